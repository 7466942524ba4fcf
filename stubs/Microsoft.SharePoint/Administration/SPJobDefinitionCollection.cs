// Stand-in for a web application's timer job definitions (in-memory farm).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly List<SPJobDefinition> store;

        internal SPJobDefinitionCollection(List<SPJobDefinition> store)
        {
            this.store = store;
        }

        public int Count { get { return store.Count; } }

        public IEnumerator<SPJobDefinition> GetEnumerator()
        {
            return store.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
