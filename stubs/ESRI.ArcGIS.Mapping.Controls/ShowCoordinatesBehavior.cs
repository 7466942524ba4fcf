// Stand-in for the mapping framework's behavior that shows the map coordinates under the mouse (drawn by the
// renderer, not rebuilt). The stand-in keeps the map it is attached to.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Windows.Interactivity;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Extensibility;

    [DisplayName("Show Coordinates")]
    public class ShowCoordinatesBehavior : Behavior<Map>
    {
        public Map Map { get; private set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            Map = AssociatedObject;
        }

        protected override void OnDetaching()
        {
            Map = null;
            base.OnDetaching();
        }
    }
}
