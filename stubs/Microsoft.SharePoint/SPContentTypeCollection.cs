// Stand-in for the content types of a web or list (in-memory farm); a missing name reads as null, as in SharePoint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPContentTypeCollection : IEnumerable
    {
        private readonly List<SPContentType> store;

        internal SPContentTypeCollection(List<SPContentType> store, SPWeb web, SPList list)
        {
            this.store = store;
            Web = web;
            List = list;
        }

        internal SPWeb Web { get; }

        internal SPList List { get; }

        public int Count { get { return store.Count; } }

        public SPContentType this[int index] { get { return store[index]; } }

        public SPContentType this[string name]
        {
            get { return store.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public SPContentType this[SPContentTypeId id]
        {
            get { return store.FirstOrDefault(c => c.Id == id); }
        }

        // Adds a web content type to the web, or a copy of it to the list.
        public SPContentType Add(SPContentType contentType)
        {
            if (this[contentType.Name] != null)
                throw new SPException("A content type with the name \"" + contentType.Name + "\" already exists.");
            SPContentType added = List == null ? contentType : contentType.CopyFor(List);
            store.Add(added);
            return added;
        }

        public void Delete(SPContentTypeId id)
        {
            store.RemoveAll(c => c.Id == id);
        }

        public IEnumerator GetEnumerator()
        {
            return store.ToList().GetEnumerator();
        }
    }
}
