// Stand-in for the mapping framework: one address input field of a locator.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class LocatorAddressField
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The name the user sees for the field.
        /// </summary>
        [DataMember]
        public string Alias { get; set; }
    }
}
