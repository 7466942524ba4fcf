// Stand-in for the views of a list in the client object model.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ViewCollection : ClientObjectCollection<View>
    {
        private readonly List list;

        internal ViewCollection(ClientContext context, List list)
            : base(context)
        {
            this.list = list;
        }

        public View GetByTitle(string title)
        {
            return new View(Context, () => list.ServerObject.Views[title]);
        }

        internal override IEnumerable<View> RetrieveItems()
        {
            return FromServerItems(list.ServerObject.Views.Cast<SPView>(), server => new View(Context, server));
        }
    }
}
