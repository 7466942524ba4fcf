// Stand-in for a diagnostics (trace log) category (in-memory farm).
namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
            : this(name, traceDefault, eventDefault, 0, 0)
        {
        }

        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault, uint messageId, uint id)
        {
            Name = name;
            TraceSeverity = traceDefault;
            EventSeverity = eventDefault;
            MessageId = messageId;
            Id = id;
        }

        public string Name { get; }

        public TraceSeverity TraceSeverity { get; set; }

        public EventSeverity EventSeverity { get; set; }

        public uint MessageId { get; }

        public uint Id { get; }

        public SPDiagnosticsArea Area { get; internal set; }
    }
}
