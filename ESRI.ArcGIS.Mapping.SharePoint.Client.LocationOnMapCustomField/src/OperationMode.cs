/*
 * Lists three modes; Normal, the first member, is the default value.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public enum OperationMode
    {
        Normal,
        SelectingCandidates,
        FixingLocation
    }
}
