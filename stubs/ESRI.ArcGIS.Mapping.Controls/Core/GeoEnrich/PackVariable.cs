// Stand-in for the mapping framework's enrichment client: a variable of a data pack, its id, alias and field type.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    using System.Runtime.Serialization;

    [DataContract]
    public class PackVariable
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Alias { get; set; }

        [DataMember]
        public string Type { get; set; }
    }
}
