// Stand-in for the mapping framework: the configuration each extension (tool or behavior) saved, by its id.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ExtensionsConfigData
    {
        [DataMember]
        public Dictionary<string, string> ExtensionsData { get; set; }
    }
}
