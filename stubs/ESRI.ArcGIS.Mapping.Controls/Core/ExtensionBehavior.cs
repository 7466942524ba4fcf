// Stand-in for the mapping framework: a map behavior from an extension, as a web part stores it (which one, its
// command and whether it is on).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExtensionBehavior
    {
        [DataMember]
        public string BehaviorId { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public string CommandValueId { get; set; }
    }
}
