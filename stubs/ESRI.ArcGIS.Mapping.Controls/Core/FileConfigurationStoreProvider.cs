// Stand-in for the mapping framework: a configuration store provider that reads the store from its configuration file
// (a data contract as XML, or as JSON), or gives the default store when it has none.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;

    public class FileConfigurationStoreProvider : ConfigurationStoreProvider
    {
        public DataFile ConfigurationFile { get; set; }

        public override void GetConfigurationStoreAsync(object userState)
        {
            if (ConfigurationFile == null || string.IsNullOrEmpty(ConfigurationFile.Path))
            {
                base.GetConfigurationStoreAsync(userState);
                return;
            }
            DataFileReader.ReadAsync(ConfigurationFile,
                text =>
                {
                    ConfigurationStore store;
                    try
                    {
                        store = Parse(text);
                    }
                    catch (Exception ex)
                    {
                        OnGetConfigurationStoreFailed(new ExceptionEventArgs(ex, userState));
                        return;
                    }
                    OnGetConfigurationStoreCompleted(new GetConfigurationStoreCompletedEventArgs { ConfigurationStore = store, UserState = userState });
                },
                error => OnGetConfigurationStoreFailed(new ExceptionEventArgs(error, userState)));
        }

        private static ConfigurationStore Parse(string text)
        {
            if (text.TrimStart().StartsWith("{", StringComparison.Ordinal))
                return JsonSerializer.Deserialize<ConfigurationStore>(text);
            using (var reader = XmlReader.Create(new StringReader(text)))
                return (ConfigurationStore)new DataContractSerializer(typeof(ConfigurationStore)).ReadObject(reader);
        }
    }
}
