/*
 * Data contract describing a SharePoint user by name, login name, title and email; all four
 * serialize as DataMembers.
 */
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    [DataContract]
    public class UserEntity
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string LoginName { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Email { get; set; }
    }
}
