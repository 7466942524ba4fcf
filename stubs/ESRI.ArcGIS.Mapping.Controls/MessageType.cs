// Stand-in for the mapping framework: the kind of a notification.
namespace ESRI.ArcGIS.Mapping.Controls
{
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }
}
