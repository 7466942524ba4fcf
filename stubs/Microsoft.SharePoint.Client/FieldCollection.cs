// Stand-in for the fields of a list in the client object model.
using System.Collections.Generic;
using System.Linq;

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
            return FromServerItems(list.ServerObject.Fields.Cast<SPField>(), server => new Field(Context, server));
        }
    }
}
