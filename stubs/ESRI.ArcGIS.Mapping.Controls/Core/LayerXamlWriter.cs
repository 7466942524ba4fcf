// Stand-in for the mapping framework: writes a layer as an element of a map document (XAML): its id, visibility and
// layer name; subclasses add their attributes. Namespaces maps the document's prefixes to XML namespaces; a namespace
// not in it yet gets a new prefix, declared on the element.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Extensibility;

    public class LayerXamlWriter
    {
        internal const string ExtensibilityNamespace = "clr-namespace:ESRI.ArcGIS.Client.Extensibility;assembly=ESRI.ArcGIS.Client";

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
            writer.WriteEndElement();
        }

        protected virtual void WriteAttributes(Layer layer)
        {
            if (!string.IsNullOrEmpty(layer.ID))
                writer.WriteAttributeString("ID", layer.ID);
            if (!layer.Visible)
                writer.WriteAttributeString("Visible", "False");
            string layerName = MapApplication.GetLayerName(layer);
            if (!string.IsNullOrEmpty(layerName))
                WriteAttachedAttribute("MapApplication.LayerName", ExtensibilityNamespace, layerName);
        }

        /// <summary>
        /// Writes an attached property (Owner.Property) in the owner's XML namespace.
        /// </summary>
        protected void WriteAttachedAttribute(string name, string ownerNamespace, string value)
        {
            writer.WriteAttributeString(GetPrefix(ownerNamespace), name, ownerNamespace, value);
        }

        private string GetPrefix(string xmlNamespace)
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
