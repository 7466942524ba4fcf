// Stand-in for the mapping framework: how large one ribbon group is drawn (MaxSize or Scale entry of a tab).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class GroupScalingInfo
    {
        [DataMember]
        public string GroupId { get; set; }

        [DataMember]
        public string Size { get; set; }
    }
}
