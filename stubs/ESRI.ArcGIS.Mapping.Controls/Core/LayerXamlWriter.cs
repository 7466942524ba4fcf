// Stand-in for the mapping framework: writes a layer as an element of a map document (XAML): its id, visibility,
// opacity, where a base map's tiles come from, layer name and the settings the framework keeps on it (pop-ups, base
// map, auto update), then its fields; subclasses add their attributes. Namespaces maps the document's prefixes to XML
// namespaces; a namespace not in it yet gets a new prefix, declared on the element. Collections are written as XAML
// 2009 generic objects (x:TypeArguments), which loose XAML reads.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Extensibility;
    using ESRI.ArcGIS.Client.WebMap;

    public class LayerXamlWriter
    {
        internal const string ExtensibilityNamespace = "clr-namespace:ESRI.ArcGIS.Client.Extensibility;assembly=ESRI.ArcGIS.Client";
        internal const string CoreNamespace = "clr-namespace:ESRI.ArcGIS.Mapping.Core;assembly=ESRI.ArcGIS.Mapping.Controls";
        private const string WebMapNamespace = "clr-namespace:ESRI.ArcGIS.Client.WebMap;assembly=ESRI.ArcGIS.Client";
        private const string Xaml2009Namespace = "http://schemas.microsoft.com/winfx/2009/xaml";
        private const string ObjectModelNamespace = "clr-namespace:System.Collections.ObjectModel;assembly=mscorlib";

        protected XmlWriter writer;
        protected Dictionary<string, string> Namespaces;

        public LayerXamlWriter(XmlWriter writer, Dictionary<string, string> namespaces)
        {
            this.writer = writer;
            Namespaces = namespaces ?? new Dictionary<string, string>();
        }

        public void WriteLayer(Layer layer, string elementName, string elementNamespace)
        {
            writer.WriteStartElement(GetPrefix(elementNamespace), elementName, elementNamespace);
            WriteAttributes(layer);
            WriteElements(layer);
            writer.WriteEndElement();
        }

        protected virtual void WriteAttributes(Layer layer)
        {
            if (!string.IsNullOrEmpty(layer.ID))
                writer.WriteAttributeString("ID", layer.ID);
            if (!layer.Visible)
                writer.WriteAttributeString("Visible", "False");
            if (layer.Opacity != 1)
                writer.WriteAttributeString("Opacity", layer.Opacity.ToString(CultureInfo.InvariantCulture));
            // Where a base map layer's tiles come from.
            ArcGISTiledMapServiceLayer tiledLayer = layer as ArcGISTiledMapServiceLayer;
            if (tiledLayer != null && !string.IsNullOrEmpty(tiledLayer.Url))
                writer.WriteAttributeString("Url", tiledLayer.Url);
            ESRI.ArcGIS.Client.Bing.TileLayer bingLayer = layer as ESRI.ArcGIS.Client.Bing.TileLayer;
            if (bingLayer != null)
            {
                writer.WriteAttributeString("LayerStyle", bingLayer.LayerStyle ?? string.Empty);
                writer.WriteAttributeString("Token", bingLayer.Token ?? string.Empty);
            }
            string layerName = MapApplication.GetLayerName(layer);
            if (!string.IsNullOrEmpty(layerName))
                WriteAttachedAttribute("MapApplication.LayerName", ExtensibilityNamespace, layerName);
            if ((bool)layer.GetValue(Document.IsBaseMapProperty))
                WriteAttachedAttribute("Document.IsBaseMap", WebMapNamespace, "True");
            if (!(bool)layer.GetValue(LayerExtensions.IsPopupEnabledProperty))
                WriteAttachedAttribute("LayerExtensions.IsPopupEnabled", CoreNamespace, "False");
            if (layer.GetUsePopupFromWebMap())
                WriteAttachedAttribute("LayerExtensions.UsePopupFromWebMap", CoreNamespace, "True");
            if (layer.GetAutoUpdateInterval() > 0)
                WriteAttachedAttribute("LayerExtensions.AutoUpdateInterval", CoreNamespace, layer.GetAutoUpdateInterval().ToString(CultureInfo.InvariantCulture));
            if (layer.GetAutoUpdateOnExtentChanged())
                WriteAttachedAttribute("LayerExtensions.AutoUpdateOnExtentChanged", CoreNamespace, "True");
        }

        /// <summary>
        /// Writes the layer's property elements: the fields shown for it.
        /// </summary>
        protected virtual void WriteElements(Layer layer)
        {
            Collection<FieldInfo> fields = layer.GetFields();
            if (fields == null)
                return;
            string corePrefix = GetPrefix(CoreNamespace);
            writer.WriteStartElement(corePrefix, "LayerExtensions.Fields", CoreNamespace);
            writer.WriteStartElement(GetPrefix(ObjectModelNamespace), "Collection", ObjectModelNamespace);
            writer.WriteAttributeString(GetPrefix(Xaml2009Namespace), "TypeArguments", Xaml2009Namespace, corePrefix + ":FieldInfo");
            foreach (FieldInfo field in fields)
            {
                writer.WriteStartElement(corePrefix, "FieldInfo", CoreNamespace);
                writer.WriteAttributeString("Name", field.Name);
                if (field.DisplayName != null)
                    writer.WriteAttributeString("DisplayName", field.DisplayName);
                writer.WriteAttributeString("FieldType", field.FieldType.ToString());
                writer.WriteAttributeString("VisibleOnMapTip", field.VisibleOnMapTip.ToString());
                writer.WriteAttributeString("VisibleInAttributeDisplay", field.VisibleInAttributeDisplay.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an attached property (Owner.Property) in the owner's XML namespace.
        /// </summary>
        protected void WriteAttachedAttribute(string name, string ownerNamespace, string value)
        {
            writer.WriteAttributeString(GetPrefix(ownerNamespace), name, ownerNamespace, value);
        }

        protected string GetPrefix(string xmlNamespace)
        {
            string prefix = Namespaces.Where(pair => pair.Value == xmlNamespace).Select(pair => pair.Key).FirstOrDefault();
            if (prefix == null)
            {
                int i = Namespaces.Count;
                do
                {
                    prefix = "ns" + i++;
                } while (Namespaces.ContainsKey(prefix));
                Namespaces[prefix] = xmlNamespace;
            }
            return prefix;
        }
    }
}
