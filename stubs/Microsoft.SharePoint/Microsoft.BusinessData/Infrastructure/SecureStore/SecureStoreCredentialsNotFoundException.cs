// Stand-in for the Secure Store (in-memory credential store for the parts' server code): the target application has no credentials set.
namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public class SecureStoreCredentialsNotFoundException : SecureStoreException
    {
        public SecureStoreCredentialsNotFoundException(string message) : base(message)
        {
        }
    }
}
