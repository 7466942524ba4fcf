// Stand-in for the Secure Store (in-memory credential store for the parts' server code): one credential value.
using System.Security;
using Microsoft.BusinessData.Infrastructure.SecureStore;

namespace Microsoft.Office.SecureStoreService.Server
{
    public class SecureStoreCredential : ISecureStoreCredential
    {
        public SecureStoreCredential(SecureString credential, SecureStoreCredentialType credentialType)
        {
            Credential = credential;
            CredentialType = credentialType;
        }

        public SecureString Credential { get; }

        public SecureStoreCredentialType CredentialType { get; }

        public void Dispose()
        {
        }
    }
}
