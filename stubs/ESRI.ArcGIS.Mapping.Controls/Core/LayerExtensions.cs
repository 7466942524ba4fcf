// Stand-in for the mapping framework: the layer properties it keeps as attached properties, read and set through extension methods.
// A layer with an auto-update interval is reloaded on that interval while it is in the view's map.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Threading;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Mapping.Controls;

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

        public static readonly DependencyProperty IsBaseMapLayerProperty = ESRI.ArcGIS.Client.WebMap.Document.IsBaseMapProperty;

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
    
        public static readonly DependencyProperty AutoUpdateIntervalProperty =
            DependencyProperty.RegisterAttached("AutoUpdateInterval", typeof(double), typeof(LayerExtensions), new PropertyMetadata(0.0, onAutoUpdateIntervalChanged));

        private static readonly ConditionalWeakTable<Layer, DispatcherTimer> autoUpdateTimers = new ConditionalWeakTable<Layer, DispatcherTimer>();

        /// <summary>
        /// Polls for updates: reloads the layer on its new interval (0: stops), until it is no longer in the view's map.
        /// </summary>
        private static void onAutoUpdateIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DispatcherTimer timer = autoUpdateTimers.GetValue((Layer)d, layer =>
            {
                var newTimer = new DispatcherTimer();
                newTimer.Tick += (o, args) =>
                {
                    if (View.Instance == null || !View.Instance.Map.Layers.Contains(layer))
                        newTimer.Stop();
                    else
                        RefreshLayerCommand.Reload(layer, null);
                };
                return newTimer;
            });
            timer.Stop();
            double interval = (double)e.NewValue;
            if (interval <= 0)
                return;
            timer.Interval = TimeSpan.FromMilliseconds(interval);
            timer.Start();
        }

        public static readonly DependencyProperty AutoUpdateOnExtentChangedProperty =
            DependencyProperty.RegisterAttached("AutoUpdateOnExtentChanged", typeof(bool), typeof(LayerExtensions), new PropertyMetadata(false));

        // The client API's own layer settings: the ribbon sets them here and the flyout pages read them there.
        public static readonly DependencyProperty IsEditableProperty = ESRI.ArcGIS.Client.Extensibility.LayerProperties.IsEditableProperty;

        public static readonly DependencyProperty IsPopupEnabledProperty = ESRI.ArcGIS.Client.Extensibility.LayerProperties.IsPopupEnabledProperty;

        public static readonly DependencyProperty IsMapTipDirtyProperty =
            DependencyProperty.RegisterAttached("IsMapTipDirty", typeof(bool), typeof(LayerExtensions), new PropertyMetadata(false));

        public static readonly DependencyProperty RendererAttributeDisplayNameProperty =
            DependencyProperty.RegisterAttached("RendererAttributeDisplayName", typeof(string), typeof(LayerExtensions), new PropertyMetadata(null));

        /// <summary>
        /// The auto-update interval in milliseconds (0: no auto update).
        /// </summary>
        public static double GetAutoUpdateInterval(this Layer layer)
        {
            return (double)layer.GetValue(AutoUpdateIntervalProperty);
        }

        public static void SetAutoUpdateInterval(this Layer layer, double value)
        {
            layer.SetValue(AutoUpdateIntervalProperty, value);
        }

        public static bool GetAutoUpdateOnExtentChanged(this Layer layer)
        {
            return (bool)layer.GetValue(AutoUpdateOnExtentChangedProperty);
        }

        public static void SetAutoUpdateOnExtentChanged(this Layer layer, bool value)
        {
            layer.SetValue(AutoUpdateOnExtentChangedProperty, value);
        }

        public static bool GetIsEditable(this Layer layer)
        {
            return (bool)layer.GetValue(IsEditableProperty);
        }

        public static void SetIsPopupEnabled(this Layer layer, bool value)
        {
            layer.SetValue(IsPopupEnabledProperty, value);
        }

        public static void SetUsePopupFromWebMap(this Layer layer, bool value)
        {
            layer.SetValue(UsePopupFromWebMapProperty, value);
        }

        public static void SetLayerInfos(this Layer layer, System.Collections.ObjectModel.Collection<LayerInformation> value)
        {
            layer.SetValue(LayerInfosProperty, value);
        }

        public static void SetIdentifyLayerIds(this Layer layer, System.Collections.ObjectModel.Collection<int> value)
        {
            layer.SetValue(IdentifyLayerIdsProperty, value);
        }

        public static void SetPopUpsOnClick(this GraphicsLayer layer, bool value)
        {
            layer.SetValue(PopUpsOnClickProperty, value);
        }

        /// <summary>
        /// Marks the layer's map tip as needing to be built again (after its fields or pop-up settings changed).
        /// </summary>
        public static void SetIsMapTipDirty(this GraphicsLayer layer, bool value)
        {
            layer.SetValue(IsMapTipDirtyProperty, value);
        }

        /// <summary>
        /// The display name of the attribute the layer's renderer classifies by, when it was set.
        /// </summary>
        public static string GetRendererAttributeDisplayName(this GraphicsLayer layer)
        {
            return (string)layer.GetValue(RendererAttributeDisplayNameProperty);
        }

        public static void SetRendererAttributeDisplayName(this GraphicsLayer layer, string value)
        {
            layer.SetValue(RendererAttributeDisplayNameProperty, value);
        }

        public static bool GetUseClustering(this GraphicsLayer layer)
        {
            return layer.Clusterer != null;
        }

        public static int GetClusterMaxPoints(this GraphicsLayer layer)
        {
            FlareClusterer clusterer = layer.Clusterer as FlareClusterer;
            return clusterer == null ? 0 : clusterer.MaximumFlareCount;
        }

        public static void ChangeClusterMaxPoints(this GraphicsLayer layer, int value)
        {
            FlareClusterer clusterer = layer.Clusterer as FlareClusterer;
            if (clusterer != null)
                clusterer.MaximumFlareCount = value;
        }

        public static int GetClusterRadius(this GraphicsLayer layer)
        {
            return layer.Clusterer == null ? 0 : layer.Clusterer.Radius;
        }

        public static void ChangeClusterRadius(this GraphicsLayer layer, int value)
        {
            if (layer.Clusterer != null)
                layer.Clusterer.Radius = value;
        }

        public static void ChangeClusterFlareBackground(this GraphicsLayer layer, System.Windows.Media.Color color)
        {
            FlareClusterer clusterer = layer.Clusterer as FlareClusterer;
            if (clusterer != null)
                clusterer.FlareBackground = new System.Windows.Media.SolidColorBrush(color);
        }

        public static void ChangeClusterFlareForeground(this GraphicsLayer layer, System.Windows.Media.Color color)
        {
            FlareClusterer clusterer = layer.Clusterer as FlareClusterer;
            if (clusterer != null)
                clusterer.FlareForeground = new System.Windows.Media.SolidColorBrush(color);
        }
}
}
