// Stand-in for the mapping framework's enrichment client: the shape of a study area around a location.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    public enum BufferType
    {
        Ring,
        DriveTime
    }
}
