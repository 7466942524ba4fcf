// Stand-in for the mapping framework: a configuration provider that builds the map from the map document (XAML) in
// its configuration file, or from the default document when it has none.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;

    public class FileConfigurationProvider : ConfigurationProvider
    {
        public DataFile ConfigurationFile { get; set; }

        public override void GetConfigurationAsync(object userState, EventHandler<GetConfigurationCompletedEventArgs> onCompleted, EventHandler<ExceptionEventArgs> onFailed)
        {
            if (ConfigurationFile == null || string.IsNullOrEmpty(ConfigurationFile.Path))
            {
                base.GetConfigurationAsync(userState, onCompleted, onFailed);
                return;
            }
            DataFileReader.ReadAsync(ConfigurationFile,
                xml => LoadConfigurationFromXmlString(xml, userState, onCompleted, onFailed),
                error =>
                {
                    if (onFailed != null)
                        onFailed(this, new ExceptionEventArgs(error, userState));
                });
        }
    }
}
