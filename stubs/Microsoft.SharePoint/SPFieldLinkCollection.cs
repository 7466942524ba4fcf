// Stand-in for a content type's field links (in-memory farm).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Unlike SharePoint's class, this stub has no Reorder and deletes links only by id.
    /// </summary>
    public class SPFieldLinkCollection : IEnumerable
    {
        private readonly List<SPFieldLink> store;

        internal SPFieldLinkCollection(List<SPFieldLink> store)
        {
            this.store = store;
        }

        public int Count { get { return store.Count; } }

        public SPFieldLink this[Guid id] { get { return store.FirstOrDefault(l => l.Id == id); } }

        public SPFieldLink this[string name] { get { return store.FirstOrDefault(l => l.Name == name); } }

        public void Add(SPFieldLink fieldLink)
        {
            if (this[fieldLink.Id] != null)
                throw new SPException("The field " + fieldLink.Name + " is already in the content type.");
            store.Add(fieldLink);
        }

        public void Delete(Guid id)
        {
            store.RemoveAll(l => l.Id == id);
        }

        public IEnumerator GetEnumerator()
        {
            return store.ToList().GetEnumerator();
        }
    }
}
