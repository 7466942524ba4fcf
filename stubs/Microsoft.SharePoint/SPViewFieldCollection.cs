// Stand-in for a view's field list (in-memory farm): internal names of the list's fields, in order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPViewFieldCollection : IEnumerable
    {
        private readonly SPView view;
        internal readonly List<string> Names = new List<string>();

        internal SPViewFieldCollection(SPView view)
        {
            this.view = view;
        }

        public int Count { get { return Names.Count; } }

        public string this[int index] { get { return Names[index]; } }

        private string Resolve(string name)
        {
            SPField f = view.ParentList.Fields.Find(name);
            if (f == null)
                throw new ArgumentException("Value does not fall within the expected range. (field " + name + ")");
            return f.InternalName;
        }

        public void Add(string strField)
        {
            string name = Resolve(strField);
            if (!Names.Contains(name))
                Names.Add(name);
        }

        public void Add(SPField field)
        {
            Add(field.InternalName);
        }

        public bool Exists(string strField)
        {
            SPField f = view.ParentList.Fields.Find(strField);
            return Names.Contains(f == null ? strField : f.InternalName);
        }

        public void MoveFieldTo(string strField, int index)
        {
            string name = Resolve(strField);
            if (!Names.Remove(name))
                throw new ArgumentException("The field " + strField + " is not in the view.");
            Names.Insert(Math.Min(Math.Max(index, 0), Names.Count), name);
        }

        public void Delete(string strField)
        {
            SPField f = view.ParentList.Fields.Find(strField);
            Names.Remove(f == null ? strField : f.InternalName);
        }

        public IEnumerator GetEnumerator()
        {
            return Names.ToList().GetEnumerator();
        }
    }
}
