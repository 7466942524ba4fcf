// Stand-in for the mapping framework: a data source whose content the user browses as resources to add layers from.
namespace ESRI.ArcGIS.Mapping.Core.DataSources
{
    using ESRI.ArcGIS.Client.Geometry;

    public interface IDataSourceWithResources
    {
        bool IsResourceSelectable(Resource resource, Filter filter);

        bool SupportsChildResources(Resource resource, Filter filter);

        Resource GetResource(string connectionString, string proxyUrl);

        void CreateLayerAsync(Resource layerResource, SpatialReference mapSpatialReference, object userState);
    }
}
