// The helper services a portal names (here the geocode services).
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Miroren
{
    [DataContract]
    public class HelperServices
    {
        [DataMember]
        public List<HelperService> geocode { get; set; }
    }
}
