// Stand-in for the mapping framework: one notification of the notification panel.
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class Notification
    {
        public string Header { get; set; }

        public string Message { get; set; }

        public string Details { get; set; }

        public MessageType Type { get; set; }
    }
}
