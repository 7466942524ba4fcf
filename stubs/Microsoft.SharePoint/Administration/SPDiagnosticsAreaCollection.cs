// Stand-in for a diagnostics service's areas (in-memory farm); a missing name reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsAreaCollection : IEnumerable<SPDiagnosticsArea>
    {
        private readonly List<SPDiagnosticsArea> store;

        internal SPDiagnosticsAreaCollection(IEnumerable<SPDiagnosticsArea> areas)
        {
            store = areas.ToList();
        }

        public SPDiagnosticsArea this[string name]
        {
            get { return store.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPDiagnosticsArea> GetEnumerator()
        {
            return store.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
