// Stand-in for a collection of the client object model: it holds the client objects of the server items it read.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public abstract class ClientObjectCollection<T> : ClientObject, IEnumerable<T> where T : ClientObject
    {
        private List<T> items = new List<T>();

        internal ClientObjectCollection(ClientContext context)
            : base(context)
        {
        }

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// The client objects of the collection's current server items, each with its values read.
        /// </summary>
        internal abstract IEnumerable<T> RetrieveItems();

        /// <summary>
        /// The client objects of the server items given, each made from a getter of its own server item.
        /// </summary>
        internal static IEnumerable<T> FromServerItems<TServer>(IEnumerable<TServer> serverItems, Func<Func<TServer>, T> newItem)
        {
            foreach (TServer item in serverItems)
            {
                TServer server = item;
                yield return newItem(() => server);
            }
        }

        internal override void Retrieve()
        {
            var retrieved = new List<T>();
            foreach (T item in RetrieveItems())
            {
                item.Retrieve();
                retrieved.Add(item);
            }
            items = retrieved;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
