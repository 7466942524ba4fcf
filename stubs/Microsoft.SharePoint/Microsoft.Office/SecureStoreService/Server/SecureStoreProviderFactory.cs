// Stand-in for the Secure Store (in-memory credential store for the parts' server code): makes the provider that reads credentials from the farm's Secure Store Service.
using Microsoft.BusinessData.Infrastructure.SecureStore;

namespace Microsoft.Office.SecureStoreService.Server
{
    public static class SecureStoreProviderFactory
    {
        public static ISecureStoreProvider Create()
        {
            return new SecureStoreProvider();
        }
    }
}
