// Stand-in for the Secure Store (in-memory credential store for the parts' server code): reads credentials from the farm's Secure Store Service for the current user.
using Microsoft.BusinessData.Infrastructure.SecureStore;
using Microsoft.SharePoint;

namespace Microsoft.Office.SecureStoreService.Server
{
    internal sealed class SecureStoreProvider : ISecureStoreProvider, ISecureStoreServiceContext
    {
        public SPServiceContext Context { get; set; }

        public SecureStoreCredentialCollection GetCredentials(string appId)
        {
            return SecureStoreService.Local.GetCredentials(appId);
        }
    }
}
