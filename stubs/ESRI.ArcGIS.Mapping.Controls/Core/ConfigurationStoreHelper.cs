// Stand-in for the mapping framework: reads settings out of a configuration store.
namespace ESRI.ArcGIS.Mapping.Core
{
    public class ConfigurationStoreHelper
    {
        public string GetGeometryServiceUrl(ConfigurationStore configurationStore)
        {
            return configurationStore == null ? null : configurationStore.GeometryService;
        }
    }
}
