// Stand-in for a list's views (in-memory farm).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPViewCollection : IEnumerable
    {
        private readonly SPList list;

        internal SPViewCollection(SPList list)
        {
            this.list = list;
        }

        public int Count { get { return list.ViewStore.Count; } }

        public SPView this[int index] { get { return list.ViewStore[index]; } }

        public SPView this[string strDisplayName]
        {
            get
            {
                SPView v = list.ViewStore.FirstOrDefault(x => string.Equals(x.Title, strDisplayName, StringComparison.OrdinalIgnoreCase));
                if (v == null)
                    throw new ArgumentException("The view " + strDisplayName + " does not exist.");
                return v;
            }
        }

        public SPView this[Guid guid]
        {
            get
            {
                SPView v = list.ViewStore.FirstOrDefault(x => x.ID == guid);
                if (v == null)
                    throw new ArgumentException("The view " + guid + " does not exist.");
                return v;
            }
        }

        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            SPView view = new SPView(list, strViewName, bMakeViewDefault);
            list.ViewStore.Add(view);
            if (strCollViewFields != null)
            {
                foreach (string f in strCollViewFields)
                    view.ViewFields.Add(f);
            }
            view.Query = strQuery ?? string.Empty;
            view.RowLimit = iRowLimit;
            view.Paged = bPaged;
            view.Update();
            return view;
        }

        public void Delete(Guid viewId)
        {
            list.ViewStore.Remove(this[viewId]);
        }

        public IEnumerator GetEnumerator()
        {
            return list.ViewStore.ToList().GetEnumerator();
        }
    }
}
