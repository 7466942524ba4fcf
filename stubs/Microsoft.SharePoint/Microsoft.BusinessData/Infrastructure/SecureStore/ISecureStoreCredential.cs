// Stand-in for the Secure Store (in-memory credential store for the parts' server code): one stored credential value.
using System;
using System.Security;

namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public interface ISecureStoreCredential : IDisposable
    {
        SecureString Credential { get; }

        SecureStoreCredentialType CredentialType { get; }
    }
}
