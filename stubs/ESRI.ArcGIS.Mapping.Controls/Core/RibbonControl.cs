// Stand-in for the mapping framework: one ribbon control of a web part ribbon, with whether it is shown.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class RibbonControl
    {
        public RibbonControl(string id)
        {
            ID = id;
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DisplayIcon { get; set; }

        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public string QueryCommand { get; set; }

        [DataMember]
        public string CommandValueId { get; set; }

        [DataMember]
        public bool IsToggleButton { get; set; }

        [DataMember]
        public bool SupportsConfiguration { get; set; }

        [DataMember]
        public bool IsCustomControl { get; set; }

        [DataMember]
        public bool IsAllowed { get; set; }

        /// <summary>
        /// The control's own ribbon XML element, when it was read from ribbon XML.
        /// </summary>
        [DataMember]
        public string RibbonXml { get; set; }

        public RibbonGroup Parent { get; set; }
    }
}
