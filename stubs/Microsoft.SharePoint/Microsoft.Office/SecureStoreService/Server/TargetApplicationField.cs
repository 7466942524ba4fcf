// Stand-in for the Secure Store (in-memory credential store for the parts' server code): one field of a target application.
using Microsoft.BusinessData.Infrastructure.SecureStore;

namespace Microsoft.Office.SecureStoreService.Server
{
    public class TargetApplicationField
    {
        public TargetApplicationField(string name, bool isMasked, SecureStoreCredentialType credentialType)
        {
            Name = name;
            IsMasked = isMasked;
            CredentialType = credentialType;
        }

        public string Name { get; }

        public bool IsMasked { get; }

        public SecureStoreCredentialType CredentialType { get; }
    }
}
