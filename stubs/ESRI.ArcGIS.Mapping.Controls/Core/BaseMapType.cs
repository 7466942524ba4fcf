// Stand-in for the mapping framework: the kind of service a base map comes from.
namespace ESRI.ArcGIS.Mapping.Core
{
    public enum BaseMapType
    {
        ArcGISServer,
        BingMaps,
        OpenStreetMap
    }
}
