// Stand-in for a registered event receiver (in-memory farm). Raise creates the receiver class named by Assembly and
// Class by reflection and calls its method for the event (ItemAdding, ItemAdded, ..., ListDeleted), in sequence
// order; a cancelled -ing event throws SPException with the receiver's ErrorMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverDefinition
    {
        private readonly List<SPEventReceiverDefinition> store;

        internal SPEventReceiverDefinition(List<SPEventReceiverDefinition> store)
        {
            this.store = store;
            Id = Guid.NewGuid();
            SequenceNumber = 10000;
        }

        public Guid Id { get; }

        public string Name { get; set; }

        public string Assembly { get; set; }

        public string Class { get; set; }

        public SPEventReceiverType Type { get; set; }

        public int SequenceNumber { get; set; }

        public SPEventReceiverSynchronization Synchronization { get; set; }

        public string Data { get; set; }

        public Guid HostId { get; internal set; }

        public SPEventHostType HostType { get; internal set; }

        // Keeps the definition; the collection's Add() hands out definitions that only count once updated.
        public void Update()
        {
            if (!store.Contains(this))
                store.Add(this);
        }

        public void Delete()
        {
            store.Remove(this);
        }

        internal Type ResolveClass()
        {
            Type type = System.Type.GetType(Class + ", " + Assembly, false);
            if (type != null)
                return type;
            string simpleName = (Assembly ?? string.Empty).Split(',')[0].Trim();
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (simpleName.Length > 0 && loaded.GetName().Name != simpleName)
                    continue;
                type = loaded.GetType(Class, false);
                if (type != null)
                    return type;
            }
            throw new SPException("The event receiver class " + Class + " in " + Assembly + " cannot be loaded.");
        }

        internal static void Raise(IEnumerable<SPEventReceiverDefinition> receivers, SPEventReceiverType eventType, SPEventPropertiesBase properties)
        {
            if (SPEventReceiverBase.FiringDisabled)
                return;
            // Every receiver runs on the calling thread here, and Synchronization is never read;
            // in SharePoint, after (-ed) events run asynchronously unless the receiver is
            // registered as synchronous.
            foreach (SPEventReceiverDefinition def in receivers.Where(r => r.Type == eventType).OrderBy(r => r.SequenceNumber).ToList())
            {
                object receiver = Activator.CreateInstance(def.ResolveClass());
                MethodInfo method = receiver.GetType().GetMethod(eventType.ToString(), new[] { properties.GetType() });
                if (method == null)
                    continue;
                properties.ReceiverData = def.Data;
                try
                {
                    method.Invoke(receiver, new object[] { properties });
                }
                catch (TargetInvocationException ex)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                if (properties.Status != SPEventReceiverStatus.Continue && (int)eventType < 10000)
                {
                    throw new SPException(string.IsNullOrEmpty(properties.ErrorMessage) ? "The operation was cancelled by an event receiver." : properties.ErrorMessage);
                }
            }
        }
    }
}
