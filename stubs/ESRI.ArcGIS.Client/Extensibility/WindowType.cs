// Stand-in for the mapping client API's application extensibility: how a window is shown.
namespace ESRI.ArcGIS.Client.Extensibility
{
    public enum WindowType
    {
        Floating,
        DesignTimeFloating
    }
}
