// Stand-in for the mapping framework: what its map behaviors share (what they draw is the renderer's, not rebuilt): the
// behavior keeps the map it is attached to (Behavior<Map>.AssociatedObject).
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Windows.Interactivity;
    using ESRI.ArcGIS.Client;

    public abstract class MapBehaviorBase : Behavior<Map>
    {
    }
}
