// Stand-in for the mapping framework: the configuration store a provider read.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;

    public class GetConfigurationStoreCompletedEventArgs : EventArgs
    {
        public ConfigurationStore ConfigurationStore { get; set; }

        public object UserState { get; set; }
    }
}
