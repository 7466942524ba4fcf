// Stand-in for the mapping framework: a base map offered in the map's gallery.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class BaseMapInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public BaseMapType BaseMapType { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string ThumbnailImage { get; set; }
    }
}
