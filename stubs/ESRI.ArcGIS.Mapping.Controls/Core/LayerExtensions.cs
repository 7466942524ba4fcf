// Stand-in for the mapping framework: the layer properties it keeps as attached properties, read and set through extension methods.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Windows;
    using ESRI.ArcGIS.Client;

    public static class LayerExtensions
    {
        public static readonly DependencyProperty IsReferenceLayerProperty =
            DependencyProperty.RegisterAttached("IsReferenceLayer", typeof(bool), typeof(LayerExtensions), new PropertyMetadata(false));

        public static readonly DependencyProperty FieldsProperty =
            DependencyProperty.RegisterAttached("Fields", typeof(System.Collections.ObjectModel.Collection<FieldInfo>), typeof(LayerExtensions), new PropertyMetadata(null));

        public static readonly DependencyProperty GeometryTypeProperty =
            DependencyProperty.RegisterAttached("GeometryType", typeof(GeometryType), typeof(LayerExtensions), new PropertyMetadata(GeometryType.Unknown));

        public static readonly DependencyProperty DisplayUrlProperty =
            DependencyProperty.RegisterAttached("DisplayUrl", typeof(string), typeof(LayerExtensions), new PropertyMetadata(null));

        public static readonly DependencyProperty DisplayFieldProperty =
            DependencyProperty.RegisterAttached("DisplayField", typeof(string), typeof(LayerExtensions), new PropertyMetadata(null));

        public static System.Collections.ObjectModel.Collection<FieldInfo> GetFields(this Layer layer)
        {
            return (System.Collections.ObjectModel.Collection<FieldInfo>)layer.GetValue(FieldsProperty);
        }

        public static void SetFields(this Layer layer, System.Collections.ObjectModel.Collection<FieldInfo> value)
        {
            layer.SetValue(FieldsProperty, value);
        }

        public static GeometryType GetGeometryType(this Layer layer)
        {
            return (GeometryType)layer.GetValue(GeometryTypeProperty);
        }

        public static void SetGeometryType(this Layer layer, GeometryType value)
        {
            layer.SetValue(GeometryTypeProperty, value);
        }

        public static void SetDisplayUrl(this Layer layer, string value)
        {
            layer.SetValue(DisplayUrlProperty, value);
        }

        public static string GetDisplayField(this Layer layer)
        {
            return (string)layer.GetValue(DisplayFieldProperty);
        }

        public static void SetDisplayField(this Layer layer, string value)
        {
            layer.SetValue(DisplayFieldProperty, value);
        }

        public static bool GetIsReferenceLayer(this Layer layer)
        {
            return (bool)layer.GetValue(IsReferenceLayerProperty);
        }

        public static void SetIsReferenceLayer(this Layer layer, bool value)
        {
            layer.SetValue(IsReferenceLayerProperty, value);
        }

        public static readonly DependencyProperty UsesProxyProperty =
            DependencyProperty.RegisterAttached("UsesProxy", typeof(bool), typeof(LayerExtensions), new PropertyMetadata(false));

        public static readonly DependencyProperty IsBaseMapLayerProperty =
            DependencyProperty.RegisterAttached("IsBaseMapLayer", typeof(bool), typeof(LayerExtensions), new PropertyMetadata(false));

        public static readonly DependencyProperty LayerInfosProperty =
            DependencyProperty.RegisterAttached("LayerInfos", typeof(System.Collections.ObjectModel.Collection<LayerInformation>), typeof(LayerExtensions), new PropertyMetadata(null));

        public static readonly DependencyProperty IdentifyLayerIdsProperty =
            DependencyProperty.RegisterAttached("IdentifyLayerIds", typeof(System.Collections.ObjectModel.Collection<int>), typeof(LayerExtensions), new PropertyMetadata(null));

        public static readonly DependencyProperty UsePopupFromWebMapProperty =
            DependencyProperty.RegisterAttached("UsePopupFromWebMap", typeof(bool), typeof(LayerExtensions), new PropertyMetadata(false));

        public static readonly DependencyProperty PopUpsOnClickProperty =
            DependencyProperty.RegisterAttached("PopUpsOnClick", typeof(bool), typeof(LayerExtensions), new PropertyMetadata(true));

        public static bool GetUsesProxy(this Layer layer)
        {
            return (bool)layer.GetValue(UsesProxyProperty);
        }

        public static bool GetIsBaseMapLayer(this Layer layer)
        {
            return (bool)layer.GetValue(IsBaseMapLayerProperty);
        }

        public static System.Collections.ObjectModel.Collection<LayerInformation> GetLayerInfos(this Layer layer)
        {
            return (System.Collections.ObjectModel.Collection<LayerInformation>)layer.GetValue(LayerInfosProperty);
        }

        public static System.Collections.ObjectModel.Collection<int> GetIdentifyLayerIds(this Layer layer)
        {
            return (System.Collections.ObjectModel.Collection<int>)layer.GetValue(IdentifyLayerIdsProperty);
        }

        public static bool GetUsePopupFromWebMap(this Layer layer)
        {
            return (bool)layer.GetValue(UsePopupFromWebMapProperty);
        }

        public static bool GetPopUpsOnClick(this GraphicsLayer layer)
        {
            return (bool)layer.GetValue(PopUpsOnClickProperty);
        }
    }
}
