// Stand-in for the mapping framework's identify behavior: on a map click it identifies the features under the
// point (the pop-up is drawn by the renderer, not rebuilt).
// The stand-in keeps the map it is attached to (MapBehaviorBase).
namespace ESRI.ArcGIS.Mapping.Identify
{
    using ESRI.ArcGIS.Client.Extensibility;
    using ESRI.ArcGIS.Mapping.Controls;

    [DisplayName("Identify")]
    public class IdentifyBehavior : MapBehaviorBase
    {
    }
}
