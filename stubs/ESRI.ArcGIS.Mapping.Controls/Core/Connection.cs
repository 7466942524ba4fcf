// Stand-in for the mapping framework: a named server connection.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class Connection
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public ConnectionType ConnectionType { get; set; }
    }
}
