// Stand-in for the mapping framework: gives the configuration store; on the server, the default one embedded in the framework.
namespace ESRI.ArcGIS.Mapping.Core
{
    public class ConfigurationStoreProvider
    {
        public virtual ConfigurationStore GetConfigurationStore()
        {
            return JsonSerializer.Deserialize<ConfigurationStore>(EmbeddedFile.Read("ConfigurationStore.json"));
        }
    }
}
