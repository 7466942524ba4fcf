// Stand-in for the mapping framework: the layer properties it keeps as attached properties, read and set through extension methods.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Windows;
    using ESRI.ArcGIS.Client;

    public static class LayerExtensions
    {
        public static readonly DependencyProperty IsReferenceLayerProperty =
            DependencyProperty.RegisterAttached("IsReferenceLayer", typeof(bool), typeof(LayerExtensions), new PropertyMetadata(false));

        public static bool GetIsReferenceLayer(this Layer layer)
        {
            return (bool)layer.GetValue(IsReferenceLayerProperty);
        }

        public static void SetIsReferenceLayer(this Layer layer, bool value)
        {
            layer.SetValue(IsReferenceLayerProperty, value);
        }
    }
}
