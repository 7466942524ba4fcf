// Stand-in for the mapping framework: the map a configuration provider built from its map document.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using ESRI.ArcGIS.Client;

    public class GetConfigurationCompletedEventArgs : EventArgs
    {
        public Map Map { get; set; }

        public object UserState { get; set; }
    }
}
