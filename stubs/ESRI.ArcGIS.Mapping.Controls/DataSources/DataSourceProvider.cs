// Stand-in for the mapping framework: gives the application its data sources. The stand-in framework brings no data
// sources of its own; a subclass adds its own and hands the rest on to these members.
namespace ESRI.ArcGIS.Mapping.DataSources
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.Core.DataSources;

    public class DataSourceProvider
    {
        public virtual IEnumerable<IDataSourceWithResources> GetAllDataSourcesWhichSupportResources()
        {
            return new List<IDataSourceWithResources>();
        }

        public virtual DataSource CreateNewDataSourceForConnectionType(ConnectionType connectionType)
        {
            return null;
        }

        public virtual DataSource CreateNewInstance(string dataSourceId)
        {
            return null;
        }

        public virtual DataSource GetDataSource(string dataSourceId)
        {
            return null;
        }

        public virtual ConnectionType MapDataSourceToConnectionType(IDataSourceWithResources dataSourceWithResources)
        {
            return ConnectionType.Undefined;
        }
    }
}
