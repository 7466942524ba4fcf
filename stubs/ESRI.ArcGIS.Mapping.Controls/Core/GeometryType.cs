// Stand-in for the mapping framework: the kind of geometry a layer or a symbol set is for.
namespace ESRI.ArcGIS.Mapping.Core
{
    public enum GeometryType
    {
        Unknown,
        Point,
        Polyline,
        Polygon,
        MarkerSymbol,
        Auto
    }
}
