/*
 * Writes a HeatMapSharePointLayer's SharePoint attributes (site, list, view, location columns,
 * view query and spatial references) into a map-document XAML, beside the layer attributes the
 * base writer puts out; spatial references are written as the list layer's writer writes them.
 */
using System.Collections.Generic;
using System.Xml;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// Extends the base layer writer with the heat map layer's SharePoint attributes; a layer of
    /// any other type gets only the base attributes.
    /// </summary>
    internal class HeatMapSharePointLayerXamlWriter : LayerXamlWriter
    {
        public HeatMapSharePointLayerXamlWriter(XmlWriter writer, Dictionary<string, string> namespaces)
            : base(writer, namespaces)
        {
        }

        protected override void WriteAttributes(Layer layer)
        {
            // The base attributes are written first. The SharePoint attributes then go on the same
            // element, and XmlWriter accepts attributes only before the element has content.
            base.WriteAttributes(layer);

            HeatMapSharePointLayer heatMapLayer = layer as HeatMapSharePointLayer;

            if (heatMapLayer != null)
            {
                // Null or empty values are skipped, so an unset setting is left out of the
                // document rather than written as an empty attribute.
                if (!string.IsNullOrEmpty(heatMapLayer.SiteServerUrl))
                {
                    writer.WriteAttributeString("SiteServerUrl", heatMapLayer.SiteServerUrl);
                }

                // Guid.Empty marks an unset ID and is not written; a set ID is written in the
                // default Guid form, 32 hex digits grouped 8-4-4-4-12 with hyphens.
                if (!System.Guid.Empty.Equals(heatMapLayer.ListId))
                {
                    writer.WriteAttributeString("ListId", heatMapLayer.ListId.ToString());
                }

                if (!System.Guid.Empty.Equals(heatMapLayer.ViewId))
                {
                    writer.WriteAttributeString("ViewId", heatMapLayer.ViewId.ToString());
                }

                // Titles are kept beside the IDs because, when the lookup by ID fails, the layer's
                // metadata check finds the list and view again by these titles.
                if (!string.IsNullOrEmpty(heatMapLayer.ListTitle))
                {
                    writer.WriteAttributeString("ListTitle", heatMapLayer.ListTitle);
                }

                if (!string.IsNullOrEmpty(heatMapLayer.ViewTitle))
                {
                    writer.WriteAttributeString("ViewTitle", heatMapLayer.ViewTitle);
                }

                // The X/Y columns and the Shape column are each optional and each is written only
                // when set.
                if (!string.IsNullOrEmpty(heatMapLayer.XColumnName))
                {
                    writer.WriteAttributeString("XColumnName", heatMapLayer.XColumnName);
                }

                if (!string.IsNullOrEmpty(heatMapLayer.YColumnName))
                {
                    writer.WriteAttributeString("YColumnName", heatMapLayer.YColumnName);
                }

                if (!string.IsNullOrEmpty(heatMapLayer.ShapeColumnName))
                {
                    writer.WriteAttributeString("ShapeColumnName", heatMapLayer.ShapeColumnName);
                }

                // The CAML text is stored as an attribute value, and XmlWriter escapes its angle
                // brackets and quotes.
                if (!string.IsNullOrEmpty(heatMapLayer.ViewQuery))
                {
                    writer.WriteAttributeString("ViewQuery", heatMapLayer.ViewQuery);
                }

                // Spatial references go through the list layer writer's static helper, so both
                // layer types write them in the same form.
                SharePointListGraphicsLayerXamlWriter.WriteSpatialReferenceAsAttribute(writer, Namespaces, "MapSpatialReference", heatMapLayer.MapSpatialReference);
                SharePointListGraphicsLayerXamlWriter.WriteSpatialReferenceAsAttribute(writer, Namespaces, "LayerSpatialReference", heatMapLayer.LayerSpatialReference);
            }
        }
    }
}
