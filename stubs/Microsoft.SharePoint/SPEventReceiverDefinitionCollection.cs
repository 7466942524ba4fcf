// Stand-in for the event receivers registered on a list or web (in-memory farm).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverDefinitionCollection : SPInMemoryCollection<SPEventReceiverDefinition>
    {
        private readonly SPList list;

        internal SPEventReceiverDefinitionCollection(List<SPEventReceiverDefinition> store, SPList list)
            : base(store)
        {
            this.list = list;
        }

        public SPEventReceiverDefinition this[Guid eventReceiverId]
        {
            get
            {
                SPEventReceiverDefinition def = items.FirstOrDefault(d => d.Id == eventReceiverId);
                if (def == null)
                    throw new ArgumentException("The event receiver " + eventReceiverId + " does not exist.");
                return def;
            }
        }

        // A new definition, kept once its Update is called.
        public SPEventReceiverDefinition Add()
        {
            return NewDefinition();
        }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            SPEventReceiverDefinition def = NewDefinition();
            def.Type = receiverType;
            def.Assembly = assembly;
            def.Class = className;
            def.Update();
        }

        private SPEventReceiverDefinition NewDefinition()
        {
            SPEventReceiverDefinition def = new SPEventReceiverDefinition(items);
            if (list != null)
            {
                def.HostId = list.ID;
                def.HostType = SPEventHostType.List;
            }
            else
            {
                // For a web, HostId stays Guid.Empty in this stub, unlike SharePoint, where it
                // holds the id of the web the receiver is registered on.
                def.HostType = SPEventHostType.Web;
            }
            return def;
        }
    }
}
