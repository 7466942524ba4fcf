// Stand-in helper for the SharePoint collections of the in-memory farm: a collection over a list the farm holds, read
// by count, by index and by enumeration (over a copy, so the list may change while it is walked).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public abstract class SPInMemoryCollection<T> : IEnumerable
    {
        internal readonly List<T> items;

        internal SPInMemoryCollection(List<T> items)
        {
            this.items = items;
        }

        public int Count { get { return items.Count; } }

        public T this[int index] { get { return items[index]; } }

        public IEnumerator GetEnumerator()
        {
            return items.ToList().GetEnumerator();
        }
    }
}
