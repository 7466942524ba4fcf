// Stand-in for the farm's web applications (in-memory farm).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplicationCollection : IEnumerable<SPWebApplication>
    {
        private readonly List<SPWebApplication> store;

        internal SPWebApplicationCollection(List<SPWebApplication> store)
        {
            this.store = store;
        }

        public int Count { get { return store.Count; } }

        public IEnumerator<SPWebApplication> GetEnumerator()
        {
            return store.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
