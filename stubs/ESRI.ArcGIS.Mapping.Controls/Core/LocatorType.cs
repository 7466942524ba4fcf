// Stand-in for the mapping framework: the kind of geocoding service a locator is.
namespace ESRI.ArcGIS.Mapping.Core
{
    public enum LocatorType
    {
        Reference,
        Single,
        ArcGIS,
        BingMaps
    }
}
