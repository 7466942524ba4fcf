// Stand-in for the mapping framework: turns clustering of a graphics layer's points on (a flare clusterer) or off.
namespace ESRI.ArcGIS.Mapping.Core
{
    using ESRI.ArcGIS.Client;

    public static class ClusterHelper
    {
        public static void ApplyClusterer(GraphicsLayer layer)
        {
            if (layer != null && layer.Clusterer == null)
                layer.Clusterer = new FlareClusterer();
        }

        public static void RemoveClusterer(GraphicsLayer layer)
        {
            if (layer != null)
                layer.Clusterer = null;
        }
    }
}
