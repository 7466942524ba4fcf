// Stand-in for the mapping framework: one symbol set file and what it is for.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class SymbolResourceDictionaryEntry
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public GeometryType GeometryType { get; set; }

        [DataMember]
        public string DisplayName { get; set; }
    }
}
