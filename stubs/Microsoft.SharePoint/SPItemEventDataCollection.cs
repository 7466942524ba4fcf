// Stand-in for the before/after values of an item event (in-memory farm): field values keyed by internal name, as
// strings; a missing key reads as null.
using System;
using System.Collections;

namespace Microsoft.SharePoint
{
    public class SPItemEventDataCollection : IEnumerable
    {
        private readonly Hashtable values = new Hashtable(StringComparer.OrdinalIgnoreCase);

        public object this[string fieldName]
        {
            get { return values[fieldName]; }
            set { values[fieldName] = value; }
        }

        public int Count { get { return values.Count; } }

        public IEnumerator GetEnumerator()
        {
            return new Hashtable(values).GetEnumerator();
        }
    }
}
