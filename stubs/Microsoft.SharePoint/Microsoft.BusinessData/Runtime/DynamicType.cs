// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a record of named values as connectors return and receive it; a name never set reads as null.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.BusinessData.Runtime
{
    public class DynamicType : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);

        public object this[string name]
        {
            get
            {
                object value;
                return values.TryGetValue(name, out value) ? value : null;
            }
            set { values[name] = value; }
        }

        public bool ContainsKey(string name)
        {
            return values.ContainsKey(name);
        }

        public ICollection<string> Keys { get { return values.Keys; } }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
