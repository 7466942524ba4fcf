// Stand-in for the Secure Store (in-memory credential store for the parts' server code): the credential values of a target application, in field order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public class SecureStoreCredentialCollection : IEnumerable<ISecureStoreCredential>, IDisposable
    {
        private readonly List<ISecureStoreCredential> credentials;

        public SecureStoreCredentialCollection(IList<ISecureStoreCredential> credentials)
        {
            this.credentials = (credentials ?? new List<ISecureStoreCredential>()).ToList();
        }

        public int Count { get { return credentials.Count; } }

        public ISecureStoreCredential this[int index] { get { return credentials[index]; } }

        public IEnumerator<ISecureStoreCredential> GetEnumerator()
        {
            return credentials.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
