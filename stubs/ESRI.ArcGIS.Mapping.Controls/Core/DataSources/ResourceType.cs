// Stand-in for the mapping framework: the kinds of catalog resources the parts use.
namespace ESRI.ArcGIS.Mapping.Core.DataSources
{
    public enum ResourceType
    {
        Project,
        SharePointList,
        SharePointView
    }
}
