// Stand-in for the mapping framework: one tab of a web part ribbon, its groups and their scaling.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class RibbonTab : RibbonItem
    {
        [DataMember]
        public List<RibbonGroup> Groups { get; set; }

        [DataMember]
        public bool IsCustomTab { get; set; }

        [DataMember]
        public List<GroupScalingInfo> MaxSizeInfos { get; set; }

        [DataMember]
        public List<GroupScalingInfo> SizeInfos { get; set; }
    }
}
