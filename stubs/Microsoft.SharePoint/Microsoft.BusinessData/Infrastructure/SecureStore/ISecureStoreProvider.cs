// Stand-in for the Secure Store (in-memory credential store for the parts' server code): reads the credentials of a target application.
namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public interface ISecureStoreProvider
    {
        SecureStoreCredentialCollection GetCredentials(string appId);
    }
}
