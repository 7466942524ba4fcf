// Stand-in for an external item in the client object model: values set through the indexer are written to the
// server's external item (through its LOB system's updater) by Update, at the next query.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace Microsoft.BusinessData.Runtime
{
    public class EntityInstance : ClientObject
    {
        private readonly Func<IEntityInstance> resolve;
        private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

        internal EntityInstance(ClientContext context, Func<IEntityInstance> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        public object this[string fieldName]
        {
            set { changes[fieldName] = value; }
        }

        public void Update()
        {
            var pending = new Dictionary<string, object>(changes);
            changes.Clear();
            Context.AddUpdate(() => ServerBridge.UpdateEntityInstance(resolve(), pending));
        }

        internal override void Retrieve()
        {
            resolve();
        }
    }
}
