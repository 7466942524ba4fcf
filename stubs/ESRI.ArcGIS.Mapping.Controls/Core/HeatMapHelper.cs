// Stand-in for the mapping framework: whether a heat map can be made from a layer (a graphics layer of points), and
// adding one: a heat map layer of the layer's points, placed just above it in the map.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Linq;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Extensibility;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Toolkit.DataSources;

    public static class HeatMapHelper
    {
        public static bool SupportsLayer(Layer layer)
        {
            GraphicsLayer graphicsLayer = layer as GraphicsLayer;
            return graphicsLayer != null && graphicsLayer.GetGeometryType() == GeometryType.Point;
        }

        public static void AddHeatMapLayer(Layer layer, ESRI.ArcGIS.Mapping.Controls.View view)
        {
            if (!SupportsLayer(layer) || view == null)
                return;
            var heatMap = new HeatMapLayer
            {
                ID = System.Guid.NewGuid().ToString(),
                HeatMapPoints = new PointCollection(((GraphicsLayer)layer).Graphics.Select(g => g.Geometry).OfType<MapPoint>())
            };
            string name = MapApplication.GetLayerName(layer);
            MapApplication.SetLayerName(heatMap, string.IsNullOrEmpty(name) ? heatMap.ID : name + " (heat map)");
            int index = view.Map.Layers.IndexOf(layer);
            view.Map.Layers.Insert(index + 1, heatMap);
            view.SelectedLayer = heatMap;
        }
    }
}
