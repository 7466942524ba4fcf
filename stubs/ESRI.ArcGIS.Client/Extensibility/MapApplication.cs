// Stand-in for the mapping client API's application extensibility: the layer name kept as an attached property on a layer.
namespace ESRI.ArcGIS.Client.Extensibility
{
    using System.Windows;

    public abstract class MapApplication
    {
        public static readonly DependencyProperty LayerNameProperty =
            DependencyProperty.RegisterAttached("LayerName", typeof(string), typeof(MapApplication), new PropertyMetadata(null));

        public static string GetLayerName(Layer layer)
        {
            return layer == null ? null : (string)layer.GetValue(LayerNameProperty);
        }

        public static void SetLayerName(Layer layer, string name)
        {
            if (layer != null)
                layer.SetValue(LayerNameProperty, name);
        }
    }
}
