// Stand-in for the items a CAML query over a list returns in the client object model.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        private readonly List list;
        private readonly CamlQuery query;

        internal ListItemCollection(ClientContext context, List list, CamlQuery query)
            : base(context)
        {
            this.list = list;
            this.query = query;
        }

        internal override IEnumerable<ListItem> RetrieveItems()
        {
            return FromServerItems(ServerBridge.GetItems(list.ServerObject, query), server => new ListItem(Context, server));
        }
    }
}
