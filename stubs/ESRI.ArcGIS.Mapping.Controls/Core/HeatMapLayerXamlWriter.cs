// Stand-in for the mapping framework: writes a heat map layer into a map document, adding to what every layer writes its
// intensity, its points and the colour gradient chosen for it (as WPF's XAML writer writes it), which reading it back
// needs.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Toolkit.DataSources;

    public class HeatMapLayerXamlWriter : LayerXamlWriter
    {
        private const string ClientNamespace = "http://schemas.esri.com/arcgis/client/2009";

        public HeatMapLayerXamlWriter(XmlWriter writer, Dictionary<string, string> namespaces)
            : base(writer, namespaces)
        {
        }

        protected override void WriteAttributes(Layer layer)
        {
            base.WriteAttributes(layer);
            writer.WriteAttributeString("Intensity", ((HeatMapLayer)layer).Intensity.ToString(CultureInfo.InvariantCulture));
        }

        protected override void WriteElements(Layer layer)
        {
            base.WriteElements(layer);
            HeatMapLayer heatMap = (HeatMapLayer)layer;
            string prefix = GetPrefix(ClientNamespace);
            writer.WriteStartElement(prefix, "HeatMapLayer.HeatMapPoints", ClientNamespace);
            writer.WriteStartElement(prefix, "PointCollection", ClientNamespace);
            foreach (MapPoint point in heatMap.HeatMapPoints)
            {
                writer.WriteStartElement(prefix, "MapPoint", ClientNamespace);
                writer.WriteAttributeString("X", point.X.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y", point.Y.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            if (heatMap.Gradient == null)
                return;
            writer.WriteStartElement(prefix, "HeatMapLayer.Gradient", ClientNamespace);
            writer.WriteRaw(System.Windows.Markup.XamlWriter.Save(heatMap.Gradient));
            writer.WriteEndElement();
        }
    }
}
