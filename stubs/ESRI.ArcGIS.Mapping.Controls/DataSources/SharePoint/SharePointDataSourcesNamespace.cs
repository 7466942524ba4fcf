// Stand-in for the mapping framework's SharePoint data sources namespace: a part imports it (009's
// SharePointConfigurationProvider) but calls none of its types, so it holds none that is public.
namespace ESRI.ArcGIS.Mapping.DataSources.SharePoint
{
    internal static class SharePointDataSourcesNamespace
    {
    }
}
