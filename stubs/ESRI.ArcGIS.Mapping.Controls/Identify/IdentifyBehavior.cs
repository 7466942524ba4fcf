// Stand-in for the mapping framework's identify behavior: on a map click it identifies the features under the
// point (the pop-up is drawn by the renderer, not rebuilt). The stand-in keeps the map it is attached to.
namespace ESRI.ArcGIS.Mapping.Identify
{
    using System.Windows.Interactivity;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Extensibility;

    [DisplayName("Identify")]
    public class IdentifyBehavior : Behavior<Map>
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
