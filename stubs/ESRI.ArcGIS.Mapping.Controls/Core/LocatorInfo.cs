// Stand-in for the mapping framework: a configured geocoding service.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ESRI.ArcGIS.Client.Geometry;

    [DataContract]
    public class LocatorInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public LocatorType LocatorType { get; set; }

        [DataMember]
        public List<LocatorAddressField> LocatorAddressFields { get; set; }

        [DataMember]
        public SpatialReference SpatialReference { get; set; }
    }
}
