// Stand-in for the Secure Store (in-memory credential store for the parts' server code): hands out the farm's Secure Store Service.
using Microsoft.SharePoint;

namespace Microsoft.Office.SecureStoreService.Server
{
    public class SecureStoreServiceProxy
    {
        public ISecureStore GetSecureStore(SPServiceContext context)
        {
            return SecureStoreService.Local;
        }
    }
}
