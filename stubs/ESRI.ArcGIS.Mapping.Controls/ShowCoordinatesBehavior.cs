// Stand-in for the mapping framework's behavior that shows the map coordinates under the mouse (drawn by the
// renderer, not rebuilt).
// The stand-in keeps the map it is attached to (MapBehaviorBase).
namespace ESRI.ArcGIS.Mapping.Controls
{
    using ESRI.ArcGIS.Client.Extensibility;

    [DisplayName("Show Coordinates")]
    public class ShowCoordinatesBehavior : MapBehaviorBase
    {
    }
}
