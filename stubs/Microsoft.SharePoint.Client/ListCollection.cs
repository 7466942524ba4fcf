// Stand-in for the lists of a web in the client object model.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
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
            return new List(Context, () => ServerBridge.GetList(web.ServerObject, id));
        }

        public List GetByTitle(string title)
        {
            return new List(Context, () => ServerBridge.GetList(web.ServerObject, title));
        }

        internal override IEnumerable<List> RetrieveItems()
        {
            return FromServerItems(ServerBridge.GetLists(web.ServerObject), server => new List(Context, server));
        }
    }
}
