// Stand-in for the Secure Store (in-memory credential store for the parts' server code): the service context a provider works in.
using Microsoft.SharePoint;

namespace Microsoft.Office.SecureStoreService.Server
{
    public interface ISecureStoreServiceContext
    {
        SPServiceContext Context { get; set; }
    }
}
