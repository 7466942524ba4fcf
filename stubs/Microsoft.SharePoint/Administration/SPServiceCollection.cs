// Stand-in for a farm's services (in-memory farm); a host adds the services its farm has.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceCollection : IEnumerable<SPService>
    {
        private readonly SPFarm farm;
        private readonly List<SPService> store = new List<SPService>();

        internal SPServiceCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        public int Count { get { lock (store) { return store.Count; } } }

        public void Add(SPService service)
        {
            service.Farm = farm;
            lock (store)
            {
                store.Add(service);
            }
        }

        public void Remove(SPService service)
        {
            lock (store)
            {
                store.Remove(service);
            }
        }

        // The service of that class (and, when a name is given, that name), or null.
        public T GetValue<T>(string name) where T : class
        {
            lock (store)
            {
                return store.OfType<T>().FirstOrDefault(s => string.IsNullOrEmpty(name) || string.Equals(((SPService)(object)s).Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public T GetValue<T>() where T : class
        {
            return GetValue<T>(null);
        }

        public IEnumerator<SPService> GetEnumerator()
        {
            lock (store)
            {
                return store.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
