// Stand-in for the mapping framework: writes a graphics layer into a map document, adding to the layer attributes the
// framework's display field and geometry type kept on the layer.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Xml;
    using ESRI.ArcGIS.Client;

    public class GraphicsLayerXamlWriter : LayerXamlWriter
    {
        internal const string CoreNamespace = "clr-namespace:ESRI.ArcGIS.Mapping.Core;assembly=ESRI.ArcGIS.Mapping.Controls";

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
        }
    }
}
