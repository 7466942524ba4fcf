// Stand-in for Include on a client collection: the stand-in reads every value of an item, so the properties named
// only shape the query that ClientContext.LoadQuery loads.
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    public static class ClientObjectQueryableExtension
    {
        public static IQueryable<T> Include<T>(this ClientObjectCollection<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return new ClientQueryable<T>(clientObjects);
        }
    }
}
