/*
 * Kinds of ribbon commands a web part can host, serialized by data contract; with no explicit
 * values, each member takes its declaration position, from Global at 0 to Selection at 8.
 */
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [DataContract()]
    public enum WebPartRibbonCommandType
    {
        [EnumMember()]
        Global,
        [EnumMember()]
        Layer,
        [EnumMember()]
        GraphicsLayer,
        [EnumMember()]
        PointSymbolCommand,
        [EnumMember()]
        PolyLineSymbolCommand,
        [EnumMember()]
        PolygonSymbolCommand,
        [EnumMember()]
        SimpleRendererCommand,
        [EnumMember()]
        RendererCommand,
        [EnumMember()]
        Selection
    }
}
