// Stand-in for the mapping framework: the base of a data source with resources. Subclasses create layers and catalogs
// and report them through the completed and failed events.
namespace ESRI.ArcGIS.Mapping.Core.DataSources
{
    using System;
    using ESRI.ArcGIS.Client.Geometry;

    public abstract class DataSourceWithResources : DataSource, IDataSourceWithResources
    {
        public event EventHandler<CreateLayerCompletedEventArgs> CreateLayerCompleted;

        public event EventHandler<ExceptionEventArgs> CreateLayerFailed;

        public event EventHandler<GetCatalogCompletedEventArgs> GetCatalogCompleted;

        public event EventHandler<ExceptionEventArgs> GetCatalogFailed;

        public abstract bool IsResourceSelectable(Resource resource, Filter filter);

        public abstract bool SupportsChildResources(Resource resource, Filter filter);

        public abstract Resource GetResource(string connectionString, string proxyUrl);

        public abstract void CreateLayerAsync(Resource layerResource, SpatialReference mapSpatialReference, object userState);

        /// <summary>
        /// Lists the resources under a resource through GetCatalogCompleted; a data source that has none to list
        /// reports GetCatalogFailed.
        /// </summary>
        public virtual void GetChildResourcesAsync(Resource parentResource, Filter filter, object userState)
        {
            OnGetCatalogFailed(new ExceptionEventArgs(new NotSupportedException(ID + " lists no child resources."), userState));
        }

        protected virtual void OnCreateLayerCompleted(CreateLayerCompletedEventArgs args)
        {
            var handler = CreateLayerCompleted;
            if (handler != null)
                handler(this, args);
        }

        protected virtual void OnCreateLayerFailed(ExceptionEventArgs args)
        {
            var handler = CreateLayerFailed;
            if (handler != null)
                handler(this, args);
        }

        protected virtual void OnGetCatalogCompleted(GetCatalogCompletedEventArgs args)
        {
            var handler = GetCatalogCompleted;
            if (handler != null)
                handler(this, args);
        }

        protected virtual void OnGetCatalogFailed(ExceptionEventArgs args)
        {
            var handler = GetCatalogFailed;
            if (handler != null)
                handler(this, args);
        }
    }
}
