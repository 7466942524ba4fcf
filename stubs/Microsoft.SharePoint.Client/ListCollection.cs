// Stand-in for the lists of a web in the client object model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Unread, it enumerates as empty here; the client library throws for an unloaded collection.
    /// </summary>
    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly Web web;

        internal ListCollection(ClientContext context, Web web)
            : base(context)
        {
            this.web = web;
        }

        public List GetById(Guid id)
        {
            return new List(Context, () => web.ServerObject.Lists[id]);
        }

        public List GetByTitle(string title)
        {
            return new List(Context, () => web.ServerObject.Lists[title]);
        }

        internal override IEnumerable<List> RetrieveItems()
        {
            return FromServerItems(web.ServerObject.Lists.Cast<SPList>(), server => new List(Context, server));
        }
    }
}
