// Stand-in for the workflow associations of a web or list (in-memory farm).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowAssociationCollection : IEnumerable
    {
        private readonly List<SPWorkflowAssociation> store;
        private readonly SPWeb web;
        private readonly SPList list;

        internal SPWorkflowAssociationCollection(List<SPWorkflowAssociation> store, SPWeb web, SPList list)
        {
            this.store = store;
            this.web = web;
            this.list = list;
        }

        public int Count { get { return store.Count; } }

        public SPWorkflowAssociation this[int index] { get { return store[index]; } }

        public SPWorkflowAssociation this[Guid associationId] { get { return store.FirstOrDefault(a => a.Id == associationId); } }

        public SPWorkflowAssociation Add(SPWorkflowAssociation association)
        {
            if (store.Any(a => a.Name == association.Name))
                throw new SPException("A workflow association with the name \"" + association.Name + "\" already exists.");
            association.ParentWeb = web;
            association.ParentList = list;
            store.Add(association);
            return association;
        }

        public SPWorkflowAssociation Update(SPWorkflowAssociation association)
        {
            // This only checks that the association is here, whereas SharePoint's Update saves the
            // association's changed settings; in this stub edits already show, since the store
            // holds that same object.
            if (!store.Contains(association))
                throw new ArgumentException("The association is not in this collection.");
            return association;
        }

        public void Remove(SPWorkflowAssociation association)
        {
            store.Remove(association);
        }

        public void Remove(Guid associationId)
        {
            store.RemoveAll(a => a.Id == associationId);
        }

        public IEnumerator GetEnumerator()
        {
            return store.ToList().GetEnumerator();
        }
    }
}
