// Stand-in for the mapping framework: a ribbon command from an extension, with the ribbon control that runs it.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExtensionCommand
    {
        [DataMember]
        public string ControlId { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string CommandValueId { get; set; }

        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public string QueryCommand { get; set; }

        [DataMember]
        public string Path { get; set; }
    }
}
