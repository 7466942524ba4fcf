// Stand-in for the Secure Store (in-memory credential store for the parts' server code): no target application has the id asked for.
namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public class SecureStoreTargetApplicationNotFoundException : SecureStoreException
    {
        public SecureStoreTargetApplicationNotFoundException(string message) : base(message)
        {
        }
    }
}
