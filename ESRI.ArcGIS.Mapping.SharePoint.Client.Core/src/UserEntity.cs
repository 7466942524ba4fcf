/*
 * Carries a user's display name, login name, title and email as plain strings with no logic. Each
 * is serialized under its own property name and is null until set.
 */
using System.Runtime.Serialization;
using Microsoft.SharePoint.Client;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [DataContract]
    public class UserEntity
    {
        /// <summary>
        /// The users display name
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        
        /// <summary>
        /// The users login name, generally in Domain\SAMAccountName format
        /// </summary>
        [DataMember]
        public string LoginName { get; set; }
        
        /// <summary>
        /// The users title
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// The users email address
        /// </summary>
        [DataMember]
        public string Email { get; set; }
    }
}
