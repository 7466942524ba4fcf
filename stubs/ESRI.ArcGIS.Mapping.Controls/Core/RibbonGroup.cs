// Stand-in for the mapping framework: one group of a ribbon tab and its controls.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class RibbonGroup : RibbonItem
    {
        [DataMember]
        public string Template { get; set; }

        [DataMember]
        public string Image32by32Popup { get; set; }

        [DataMember]
        public List<RibbonControl> Controls { get; set; }

        [DataMember]
        public bool IsCustomGroup { get; set; }

        public RibbonTab Parent { get; set; }
    }
}
