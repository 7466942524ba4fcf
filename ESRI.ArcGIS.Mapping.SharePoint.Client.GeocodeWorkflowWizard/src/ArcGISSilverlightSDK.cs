/*
 * Enumerations whose EnumMember attributes pair each .NET value with its ArcGIS REST string name,
 * such as Point with esriGeometryPoint. This lets geometry types, field types and publish file
 * types be matched to the names the REST service uses.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    using System.Runtime.Serialization;
    using System;

    public enum GeometryType {
        /// <summary>
        /// Unknown has no REST name attached.
        /// </summary>
        Unknown = 0,

        [EnumMember(Value = "esriGeometryPoint")]
        Point = 1,

        [EnumMember(Value = "esriGeometryPolyline")]
        Polyline = 2,

        [EnumMember(Value = "esriGeometryPolygon")]
        Polygon = 3,
    }

    public enum FieldType {
        [EnumMember(Value = "esriFieldTypeOID")]
        OID = 0,

        [EnumMember(Value = "esriFieldTypeString")]
        String = 1,

        [EnumMember(Value = "esriFieldTypeDouble")]
        Double = 2,

        [EnumMember(Value = "esriFieldTypeInteger")]
        Integer = 3,

        /// <summary>
        /// ShortInteger and Float carry the REST names esriFieldTypeSmallInteger and
        /// esriFieldTypeSingle, so the .NET names differ from the strings.
        /// </summary>
        [EnumMember(Value = "esriFieldTypeSmallInteger")]
        ShortInteger = 4,

        [EnumMember(Value = "esriFieldTypeSingle")]
        Float = 5,

        [EnumMember(Value = "esriFieldTypeDate")]
        Date = 6,

        [EnumMember(Value = "esriFieldTypeBlob")]
        Blob = 7,

        [EnumMember(Value = "esriFieldTypeRaster")]
        Raster = 8,

        [EnumMember(Value = "esriFieldTypeGUID")]
        Guid = 9,

        [EnumMember(Value = "esriFieldTypeGlobalID")]
        GlobalId = 10,

        [EnumMember(Value = "esriFieldTypeXML")]
        Xml = 11,

        [EnumMember(Value = "esriFieldTypeGeometry")]
        Geometry = 12
    }

    /// <summary>
    /// The members have no explicit numbers, so they take 0, 1 and 2 in order.
    /// </summary>
    public enum PublishFileType {
        [EnumMember(Value = "csv")]
        csv,

        [EnumMember(Value = "shapefile")]
        Shapefile,

        [EnumMember(Value = "gpx")]
        Gpx
    }
}
