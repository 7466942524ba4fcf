// Stand-in for the mapping framework: what a ribbon tab and a ribbon group both carry (id, command, title, description
// and whether it is allowed).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public abstract class RibbonItem
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool? IsAllowed { get; set; }
    }
}
