// Stand-in for the mapping framework: the services a site uses (locators, base maps, geometry service, portal, proxy, Bing key).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    [DataContract]
    public class ConfigurationStore
    {
        /// <summary>
        /// The store the application's configuration store provider gave last (its geometry service projects layers).
        /// </summary>
        public static ConfigurationStore Current { get; set; }

        [DataMember]
        public List<LocatorInfo> Locators { get; set; }

        [DataMember]
        public ObservableCollection<BaseMapInfo> BaseMaps { get; set; }

        [DataMember]
        public string GeometryService { get; set; }

        [DataMember]
        public string ArcGISConnection { get; set; }

        [DataMember]
        public string ArcGISProxy { get; set; }

        [DataMember]
        public string BingMapsAppId { get; set; }
    }
}
