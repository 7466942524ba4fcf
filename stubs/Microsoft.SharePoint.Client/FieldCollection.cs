// Stand-in for the fields of a list in the client object model.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class FieldCollection : ClientObjectCollection<Field>
    {
        private readonly List list;

        internal FieldCollection(ClientContext context, List list)
            : base(context)
        {
            this.list = list;
        }

        internal override IEnumerable<Field> RetrieveItems()
        {
            return FromServerItems(ServerBridge.GetFields(list.ServerObject), server => new Field(Context, server));
        }
    }
}
