// Stand-in for the internal names of a view's fields in the client object model, read with the view.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class ViewFieldCollection : ClientObject, IEnumerable<string>
    {
        private List<string> names = new List<string>();

        internal ViewFieldCollection(ClientContext context)
            : base(context)
        {
        }

        public int Count
        {
            get { return names.Count; }
        }

        internal void Set(IEnumerable<string> viewFields)
        {
            names = new List<string>(viewFields);
        }

        internal override void Retrieve()
        {
        }

        public IEnumerator<string> GetEnumerator()
        {
            return names.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
