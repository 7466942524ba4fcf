// Stand-in for the mapping client API: the web map document, here only its attached IsBaseMap flag on layers (set
// from a map document).
namespace ESRI.ArcGIS.Client.WebMap
{
    using System.Windows;

    public class Document
    {
        public static readonly DependencyProperty IsBaseMapProperty =
            DependencyProperty.RegisterAttached("IsBaseMap", typeof(bool), typeof(Document), new PropertyMetadata(false));

        public static void SetIsBaseMap(Layer layer, bool value)
        {
            layer.SetValue(IsBaseMapProperty, value);
        }
    }
}
