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
            foreach (SPListItem item in ServerBridge.GetItems(list.ServerObject, query))
            {
                SPListItem server = item;
                yield return new ListItem(Context, () => server);
            }
        }
    }
}
