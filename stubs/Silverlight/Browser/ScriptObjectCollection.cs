// Stand-in for a script collection of page objects, as GetElementsByTagName returns it.
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    /// <summary>
    /// Keeps a copy of the elements given at creation, so later changes to the page don't reach it.
    /// </summary>
    public sealed class ScriptObjectCollection : ScriptObject, IEnumerable<ScriptObject>
    {
        private readonly List<ScriptObject> items;

        internal ScriptObjectCollection(IEnumerable<ScriptObject> items)
        {
            this.items = new List<ScriptObject>(items);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public ScriptObject this[int index]
        {
            get { return items[index]; }
        }

        public IEnumerator<ScriptObject> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
