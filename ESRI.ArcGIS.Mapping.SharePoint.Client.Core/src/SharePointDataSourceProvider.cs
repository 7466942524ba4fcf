/*
 * Adds SharePoint to the base provider's data sources. Each lookup that matches the SharePoint
 * connection type, the id 'SharePoint' or a SharePointDataSource instance is answered here, and
 * every other case is passed to the base implementation. Every matching call creates a new
 * SharePointDataSource, so callers never share one.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Core.DataSources;
using ESRI.ArcGIS.Mapping.DataSources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// A data source provider that knows about the SharePoint data sources
    /// </summary>
    public class SharePointDataSourceProvider : DataSourceProvider 
    {
        public override IEnumerable<IDataSourceWithResources> GetAllDataSourcesWhichSupportResources()
        {
            List<IDataSourceWithResources> dataSourcesWithResources = new List<IDataSourceWithResources>();
            dataSourcesWithResources.Add(new SharePointDataSource());
            // SharePoint is listed first, ahead of every source the base provider returns.
            dataSourcesWithResources.AddRange(base.GetAllDataSourcesWhichSupportResources());

            return dataSourcesWithResources;
        }

        public override DataSource CreateNewDataSourceForConnectionType(ConnectionType connectionType)
        {
            if (connectionType == ConnectionType.SharePoint)
            {
                return new SharePointDataSource();
            }

            return base.CreateNewDataSourceForConnectionType(connectionType);
        }

        public override DataSource CreateNewInstance(string dataSourceId)
        {
            // The same literal as SharePointDataSource.ID, so a stored id maps back to this
            // source.
            if (dataSourceId == "SharePoint")
            {
                return new SharePointDataSource();
            }

            return base.CreateNewInstance(dataSourceId);
        }

        public override DataSource GetDataSource(string dataSourceId)
        {
            if (dataSourceId == "SharePoint")
            {
                return new SharePointDataSource();
            }

            return base.GetDataSource(dataSourceId);
        }

        public override ConnectionType MapDataSourceToConnectionType(IDataSourceWithResources dataSourceWithResources)
        {
            if (dataSourceWithResources is SharePointDataSource)
            {
                return ConnectionType.SharePoint;
            }

            return base.MapDataSourceToConnectionType(dataSourceWithResources);
        }
    }
}
