// Stand-in for the mapping framework: writes a graphics layer into a map document, adding to the layer attributes the
// framework's display field, geometry type and pop-up settings kept on the layer, and its renderer (with its symbols,
// as WPF's XAML writer writes it) to its elements.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Xml;
    using ESRI.ArcGIS.Client;

    public class GraphicsLayerXamlWriter : LayerXamlWriter
    {
        public GraphicsLayerXamlWriter(XmlWriter writer, Dictionary<string, string> namespaces)
            : base(writer, namespaces)
        {
        }

        protected override void WriteAttributes(Layer layer)
        {
            base.WriteAttributes(layer);
            string displayField = layer.GetDisplayField();
            if (!string.IsNullOrEmpty(displayField))
                WriteAttachedAttribute("LayerExtensions.DisplayField", CoreNamespace, displayField);
            GeometryType geometryType = layer.GetGeometryType();
            if (geometryType != GeometryType.Unknown)
                WriteAttachedAttribute("LayerExtensions.GeometryType", CoreNamespace, geometryType.ToString());
            GraphicsLayer graphicsLayer = layer as GraphicsLayer;
            if (graphicsLayer == null)
                return;
            if (!graphicsLayer.GetPopUpsOnClick())
                WriteAttachedAttribute("LayerExtensions.PopUpsOnClick", CoreNamespace, "False");
            string rendererAttribute = graphicsLayer.GetRendererAttributeDisplayName();
            if (!string.IsNullOrEmpty(rendererAttribute))
                WriteAttachedAttribute("LayerExtensions.RendererAttributeDisplayName", CoreNamespace, rendererAttribute);
        }

        protected override void WriteElements(Layer layer)
        {
            base.WriteElements(layer);
            GraphicsLayer graphicsLayer = layer as GraphicsLayer;
            if (graphicsLayer != null && graphicsLayer.Renderer != null)
                writeRenderer(graphicsLayer.Renderer);
        }

        private void writeRenderer(IRenderer renderer)
        {
            const string clientNamespace = "http://schemas.esri.com/arcgis/client/2009";
            writer.WriteStartElement(GetPrefix(clientNamespace), "GraphicsLayer.Renderer", clientNamespace);
            writer.WriteRaw(System.Windows.Markup.XamlWriter.Save(renderer));
            writer.WriteEndElement();
        }
    }
}
