// Stand-in for the mapping framework: gives the configuration store; on the server, the default one embedded in the framework.
namespace ESRI.ArcGIS.Mapping.Core
{
    public class ConfigurationStoreProvider
    {
        public virtual ConfigurationStore GetConfigurationStore()
        {
            return JsonSerializer.Deserialize<ConfigurationStore>(EmbeddedFile.Read("ConfigurationStore.json"));
        }

        public event System.EventHandler<GetConfigurationStoreCompletedEventArgs> GetConfigurationStoreCompleted;

        public event System.EventHandler<ExceptionEventArgs> GetConfigurationStoreFailed;

        /// <summary>
        /// Reads the default configuration store and raises GetConfigurationStoreCompleted (or GetConfigurationStoreFailed).
        /// </summary>
        public virtual void GetConfigurationStoreAsync(object userState)
        {
            ConfigurationStore store;
            try
            {
                store = GetConfigurationStore();
            }
            catch (System.Exception ex)
            {
                OnGetConfigurationStoreFailed(new ExceptionEventArgs(ex, userState));
                return;
            }
            OnGetConfigurationStoreCompleted(new GetConfigurationStoreCompletedEventArgs { ConfigurationStore = store, UserState = userState });
        }

        /// <summary>
        /// Makes the store the current one (ConfigurationStore.Current) and raises GetConfigurationStoreCompleted.
        /// </summary>
        protected virtual void OnGetConfigurationStoreCompleted(GetConfigurationStoreCompletedEventArgs args)
        {
            if (args.ConfigurationStore != null)
                ConfigurationStore.Current = args.ConfigurationStore;
            var handler = GetConfigurationStoreCompleted;
            if (handler != null)
                handler(this, args);
        }

        protected virtual void OnGetConfigurationStoreFailed(ExceptionEventArgs args)
        {
            var handler = GetConfigurationStoreFailed;
            if (handler != null)
                handler(this, args);
        }
    }
}
