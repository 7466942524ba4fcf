/*
 * Serializes a SharePointListGraphicsLayer as XML attributes on top of what the graphics layer
 * writer emits. Each property is written only when it holds a non-default value. That means empty
 * strings, Guid.Empty, null references and a true click behaviour produce no attribute at all.
 * Spatial references are flattened to a single attribute string through the static helper.
 */
using System.Collections.Generic;
using System.Xml;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    internal class SharePointListGraphicsLayerXamlWriter : GraphicsLayerXamlWriter
    {
        public SharePointListGraphicsLayerXamlWriter(XmlWriter writer, Dictionary<string, string> namespaces)
            : base(writer, namespaces)
        {
        }

        protected override void WriteAttributes(Layer layer)
        {
            // The base attributes come first, so a layer that is not a SharePoint layer still gets
            // them and nothing more.
            base.WriteAttributes(layer);

            SharePointListGraphicsLayer splayer = layer as SharePointListGraphicsLayer;

            if (splayer != null)
            {
                if (!string.IsNullOrEmpty(splayer.SiteServerUrl))
                {
                    writer.WriteAttributeString("SiteServerUrl", splayer.SiteServerUrl);
                }

                // Guid.Empty is the value CreateLayerAsync leaves when its Tag was missing, and
                // such ids are omitted.
                if (!System.Guid.Empty.Equals(splayer.ListId))
                {
                    writer.WriteAttributeString("ListId", splayer.ListId.ToString());
                }

                if (!System.Guid.Empty.Equals(splayer.ViewId))
                {
                    writer.WriteAttributeString("ViewId", splayer.ViewId.ToString());
                }

                if (!string.IsNullOrEmpty(splayer.ListTitle))
                {
                    writer.WriteAttributeString("ListTitle", splayer.ListTitle);
                }

                if (!string.IsNullOrEmpty(splayer.ViewTitle))
                {
                    writer.WriteAttributeString("ViewTitle", splayer.ViewTitle);
                }

                if (!string.IsNullOrEmpty(splayer.XColumnName))
                {
                    writer.WriteAttributeString("XColumnName", splayer.XColumnName);
                }

                if (!string.IsNullOrEmpty(splayer.YColumnName))
                {
                    writer.WriteAttributeString("YColumnName", splayer.YColumnName);
                }

                if (!string.IsNullOrEmpty(splayer.ShapeColumnName))
                {
                    // The geometry type is meaningful only with a shape column, so it is written
                    // just alongside it.
                    writer.WriteAttributeString("ShapeColumnName", splayer.ShapeColumnName);
                    writer.WriteAttributeString("GeometryTypeInShapeColumn", splayer.GeometryTypeInShapeColumn.ToString());
                }

                if (!string.IsNullOrEmpty(splayer.ViewQuery))
                {
                    writer.WriteAttributeString("ViewQuery", splayer.ViewQuery);
                }

                if (splayer.MapSpatialReference != null)
                {
                    WriteSpatialReferenceAsAttribute(writer, Namespaces, "MapSpatialReference", splayer.MapSpatialReference);
                }

                if (splayer.LayerSpatialReference != null)
                {
                    WriteSpatialReferenceAsAttribute(writer, Namespaces, "LayerSpatialReference", splayer.LayerSpatialReference);
                }

                if (!string.IsNullOrEmpty(splayer.LastUpdateCheckTokenValue))
                {
                    writer.WriteAttributeString("LastUpdateCheckTokenValue", splayer.LastUpdateCheckTokenValue);
                }
                // Only the false case is written, so a missing attribute stands for the enabled
                // default.
                if (!splayer.IsItemOnClickBehaviorEnabled)
                {
                    writer.WriteAttributeString("IsItemOnClickBehaviorEnabled", "false");
                }

            }
        }

        /// <summary>
        /// Prefers WKT over WKID. For example, a reference with WKID 4326 and no WKT is written as
        /// '4326'. A reference with neither, or a null reference, writes nothing.
        /// </summary>
        internal static void WriteSpatialReferenceAsAttribute(XmlWriter writer, Dictionary<string, string> Namespaces, string propertyName, SpatialReference sRef)
        {
            if (sRef == null)
                return;

            if (!string.IsNullOrEmpty(sRef.WKT))
            {
                writer.WriteAttributeString(propertyName, sRef.WKT);
            }
            else if (sRef.WKID != 0)
            {
                writer.WriteAttributeString(propertyName, sRef.WKID.ToString());
            }
        }
    }
}
