// Stand-in for the mapping framework: the proxy a layer's requests go through, kept as an attached property of the layer.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Windows;
    using ESRI.ArcGIS.Client;

    public static class ProxyUrlHelper
    {
        public static readonly DependencyProperty ProxyUrlProperty =
            DependencyProperty.RegisterAttached("ProxyUrl", typeof(string), typeof(ProxyUrlHelper), new PropertyMetadata(null));

        public static string GetProxyUrl(Layer layer)
        {
            return (string)layer.GetValue(ProxyUrlProperty);
        }

        public static void SetProxyUrl(Layer layer, string value)
        {
            layer.SetValue(ProxyUrlProperty, value);
        }
    }
}
