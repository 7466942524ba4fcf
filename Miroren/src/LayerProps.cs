/*
 * Adds bindable base-map and reference flags and a title accessor to ArcGIS layers. The attached
 * properties store their own values, but their change callbacks copy each new value to
 * Document.IsBaseMapProperty or to the layer's reference-layer extension. The getters and setters
 * read and write those targets directly, so a value set in markup and one set from code end up in
 * the same place. Title access goes through the MapApplication layer name.
 */
using System.Windows;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.WebMap;
using ESRI.ArcGIS.Mapping.Core;

namespace Miroren
{
    public class LayerProps
    {
        /// <summary>
        /// Attached to Layer with a default of false. Changes are forwarded by
        /// OnIsBaseMapLayerPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsBaseMapLayerProperty =
            DependencyProperty.RegisterAttached(
                "IsBaseMapLayer",
                typeof(bool),
                typeof(Layer),
                new PropertyMetadata(false, OnIsBaseMapLayerPropertyChanged));

        /// <summary>
        /// The registered name is "IsReferenceLayer", not the field's name.
        /// </summary>
        public static readonly DependencyProperty IsReferenceProperty =
            DependencyProperty.RegisterAttached(
                "IsReferenceLayer",
                typeof(bool),
                typeof(Layer),
                new PropertyMetadata(false, OnIsReferenceLayerPropertyChanged));


        public static bool GetIsBaseMapLayer(Layer o)
        {
            // A null layer yields false.
            return o != null && (bool)(o.GetValue(Document.IsBaseMapProperty));
        }

        public static void SetIsBaseMapLayer(Layer layer, bool value)
        {
            if (layer != null)
            {
                layer.SetValue(Document.IsBaseMapProperty, value);
            }
        }

        public static bool GetIsReferenceLayer(Layer o)
        {
            return o.GetIsReferenceLayer();
        }
        public static void SetIsReferenceLayer(Layer layer, bool value)
        {
            layer.SetIsReferenceLayer ( value);
        }

        public static string GetTitle(Layer layer)
        {
            return MapApplication.GetLayerName(layer);
        }
        public static void SetTitle(Layer layer, string layerName)
        {
            MapApplication.SetLayerName(layer, layerName);
        }

        private static void OnIsBaseMapLayerPropertyChanged(DependencyObject d,
                                                            DependencyPropertyChangedEventArgs e)
        {
            Layer layer = d as Layer;
            if (layer != null)
            {
                // Without this copy, GetIsBaseMapLayer would not see values set through the
                // attached property.
                layer.SetValue(Document.IsBaseMapProperty, (bool)e.NewValue);
            }
        }

        private static void OnIsReferenceLayerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Layer layer = d as Layer;
            if (layer != null)
            {
                // Forwards to the same extension that GetIsReferenceLayer reads.
                layer.SetIsReferenceLayer( (bool)e.NewValue);
            }
        }
    }
}
