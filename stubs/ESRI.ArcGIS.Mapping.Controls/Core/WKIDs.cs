// Stand-in for the mapping framework: well-known spatial reference IDs.
namespace ESRI.ArcGIS.Mapping.Core
{
    public static class WKIDs
    {
        public const int Geographic = 4326;
    }
}
