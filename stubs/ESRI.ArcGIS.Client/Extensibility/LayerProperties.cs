// Stand-in for the mapping client API's extensibility: layer settings an application keeps as attached properties.
namespace ESRI.ArcGIS.Client.Extensibility
{
    using System.Windows;

    public static class LayerProperties
    {
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.RegisterAttached("IsEditable", typeof(bool), typeof(LayerProperties), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPopupEnabledProperty =
            DependencyProperty.RegisterAttached("IsPopupEnabled", typeof(bool), typeof(LayerProperties), new PropertyMetadata(true));

        public static bool GetIsPopupEnabled(Layer layer)
        {
            return (bool)layer.GetValue(IsPopupEnabledProperty);
        }
    }
}
