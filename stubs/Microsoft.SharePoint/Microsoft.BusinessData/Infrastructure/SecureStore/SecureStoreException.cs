// Stand-in for the Secure Store (in-memory credential store for the parts' server code): the base of the Secure Store's errors.
using System;

namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public class SecureStoreException : Exception
    {
        public SecureStoreException(string message) : base(message)
        {
        }
    }
}
