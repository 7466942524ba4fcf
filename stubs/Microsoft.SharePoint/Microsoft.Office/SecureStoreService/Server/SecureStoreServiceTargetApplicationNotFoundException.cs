// Stand-in for the Secure Store (in-memory credential store for the parts' server code): the store has no target application with the id asked for.
using Microsoft.BusinessData.Infrastructure.SecureStore;

namespace Microsoft.Office.SecureStoreService.Server
{
    public class SecureStoreServiceTargetApplicationNotFoundException : SecureStoreTargetApplicationNotFoundException
    {
        public SecureStoreServiceTargetApplicationNotFoundException(string message) : base(message)
        {
        }
    }
}
