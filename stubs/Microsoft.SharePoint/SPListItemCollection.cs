// Stand-in for a set of list items (in-memory farm): a snapshot of the rows the list or a query gave.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, List<SPItemRow> rows)
        {
            this.list = list;
            items = rows.Select(r => new SPListItem(list, r)).ToList();
        }

        public SPList List { get { return list; } }

        public int Count { get { return items.Count; } }

        public SPListItem this[int index] { get { return items[index]; } }

        public SPListItem this[Guid uniqueId]
        {
            get
            {
                SPListItem item = items.FirstOrDefault(i => i.UniqueId == uniqueId);
                if (item == null)
                    throw new ArgumentException("Item does not exist.");
                return item;
            }
        }

        // A new item in the list's root folder, saved on its first Update.
        public SPListItem Add()
        {
            return new SPListItem(list, list.RootFolder);
        }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            SPFolder folder = string.IsNullOrEmpty(folderUrl) ? list.RootFolder : list.ParentWeb.GetFolder(folderUrl);
            if (!folder.Exists)
                throw new SPException("The folder " + folderUrl + " does not exist.");
            if (underlyingObjectType == SPFileSystemObjectType.Folder)
                return folder.AddChild(leafName).Item;
            return new SPListItem(list, folder);
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = items.FirstOrDefault(i => i.ID == id);
            if (item == null)
                throw new ArgumentException("Item does not exist.");
            return item;
        }

        public void Delete(int index)
        {
            SPListItem item = items[index];
            item.Delete();
            items.RemoveAt(index);
        }

        public IEnumerator GetEnumerator()
        {
            return items.ToList().GetEnumerator();
        }
    }
}
