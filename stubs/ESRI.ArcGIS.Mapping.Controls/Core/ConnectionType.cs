// Stand-in for the mapping framework: the kind of server a connection points at (Sharepoint is the older spelling).
namespace ESRI.ArcGIS.Mapping.Core
{
    public enum ConnectionType
    {
        Undefined,
        ArcGisServer,
        SharePoint,
        SpatialDataService,
        Sharepoint = SharePoint
    }
}
