// The sign-in that the portal caches in the browser's esri_auth cookie (JSON), as far as the client apps read it.
using System.Runtime.Serialization;

namespace Miroren
{
    [DataContract]
    public class CachedSignIn
    {
        [DataMember(Name = "email")]
        public string Email { get; set; }
    }
}
