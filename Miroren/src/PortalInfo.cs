// The portal information (portals/self) as far as the client apps read it: the portal's helper services.
using System.Runtime.Serialization;

namespace Miroren
{
    [DataContract]
    public class PortalInfo
    {
        [DataMember]
        public HelperServices helperServices { get; set; }
    }
}
