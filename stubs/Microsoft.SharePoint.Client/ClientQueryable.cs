// Stand-in for the query over a client collection that Include returns and ClientContext.LoadQuery loads.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Applying operators yields a LINQ to Objects query that LoadQuery here rejects, unlike the
    /// client library.
    /// </summary>
    internal sealed class ClientQueryable<T> : IQueryable<T> where T : ClientObject
    {
        private readonly IQueryable<T> query;

        internal ClientQueryable(ClientObjectCollection<T> collection)
        {
            Collection = collection;
            query = collection.AsQueryable();
        }

        internal ClientObjectCollection<T> Collection { get; private set; }

        public System.Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return query.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return query.Provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
