// Stand-in for a diagnostics area's categories (in-memory farm); a missing name reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsCategoryCollection : IEnumerable<SPDiagnosticsCategory>
    {
        private readonly List<SPDiagnosticsCategory> store;

        internal SPDiagnosticsCategoryCollection(List<SPDiagnosticsCategory> store)
        {
            this.store = store;
        }

        public SPDiagnosticsCategory this[string name]
        {
            get { return store.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPDiagnosticsCategory> GetEnumerator()
        {
            return store.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
