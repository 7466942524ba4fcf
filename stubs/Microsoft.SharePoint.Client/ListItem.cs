// Stand-in for a list item in the client object model: its id and its field values by internal name (URL fields as
// FieldUrlValue).
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class ListItem : ClientObject
    {
        private readonly Func<SPListItem> resolve;

        internal ListItem(ClientContext context, Func<SPListItem> resolve)
            : base(context)
        {
            this.resolve = resolve;
            FieldValues = new Dictionary<string, object>();
        }

        public int Id { get; private set; }

        public Dictionary<string, object> FieldValues { get; private set; }

        public object this[string fieldName]
        {
            get
            {
                object value;
                return FieldValues.TryGetValue(fieldName, out value) ? value : null;
            }
        }

        internal override void Retrieve()
        {
            SPListItem item = resolve();
            Id = item.ID;
            FieldValues = ServerBridge.GetFieldValues(item);
        }
    }
}
