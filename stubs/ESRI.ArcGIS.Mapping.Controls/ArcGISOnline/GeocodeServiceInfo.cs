// Stand-in for the mapping framework: the part of a geocode service's description (read from its URL with f=json) that
// tells a world geocoder apart: the countries it covers.
namespace ESRI.ArcGIS.Mapping.Controls.ArcGISOnline
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class GeocodeServiceInfo
    {
        [DataMember(Name = "countries")]
        public List<string> CountryCodes { get; set; }
    }
}
