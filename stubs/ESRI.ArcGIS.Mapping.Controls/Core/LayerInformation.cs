// Stand-in for the mapping framework: one sub-layer of a map service layer with the fields it shows.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    [DataContract]
    public class LayerInformation
    {
        [DataMember]
        public Collection<FieldInfo> Fields { get; set; }
    }
}
