// One helper service of a portal, given by its URL.
using System.Runtime.Serialization;

namespace Miroren
{
    [DataContract]
    public class HelperService
    {
        [DataMember]
        public string url { get; set; }
    }
}
