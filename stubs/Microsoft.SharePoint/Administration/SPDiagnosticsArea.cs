// Stand-in for a diagnostics (trace log) area (in-memory farm).
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsArea
    {
        private readonly List<SPDiagnosticsCategory> categories;

        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
            : this(name, 0, 0, false, categories)
        {
        }

        public SPDiagnosticsArea(string name, uint messageId, uint id, bool hidden, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            MessageId = messageId;
            Id = id;
            Hidden = hidden;
            this.categories = (categories ?? Enumerable.Empty<SPDiagnosticsCategory>()).ToList();
            foreach (SPDiagnosticsCategory c in this.categories)
                c.Area = this;
        }

        public string Name { get; }

        public uint MessageId { get; }

        public uint Id { get; }

        public bool Hidden { get; }

        public SPDiagnosticsCategoryCollection Categories { get { return new SPDiagnosticsCategoryCollection(categories); } }
    }
}
