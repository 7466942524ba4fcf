// Stand-in for a SharePoint folder (in-memory farm): keeps its sub-folders, files and property bag. A list's root
// folder and the folders under it belong to the list; folders created in a list also get a folder item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPFolder
    {
        internal readonly List<SPFolder> FolderStore = new List<SPFolder>();
        internal readonly List<SPFile> FileStore = new List<SPFile>();
        internal bool Missing;
        private readonly Hashtable properties = new Hashtable();

        internal SPFolder(SPWeb web, SPList list, SPFolder parent, string name)
        {
            ParentWeb = web;
            List = list;
            ParentFolder = parent;
            Name = name;
            UniqueId = Guid.NewGuid();
        }

        internal SPList List { get; set; }

        internal SPItemRow Row { get; set; }

        public Guid UniqueId { get; }

        public string Name { get; internal set; }

        public SPWeb ParentWeb { get; }

        public SPFolder ParentFolder { get; private set; }

        public bool Exists
        {
            get
            {
                if (Missing)
                    return false;
                SPFolder f = this;
                while (f.ParentFolder != null)
                {
                    if (!f.ParentFolder.FolderStore.Contains(f))
                        return false;
                    f = f.ParentFolder;
                }
                return f == ParentWeb.RootFolder;
            }
        }

        // The web-relative URL, e.g. "Lists/Tasks" or "Shared Documents/sub".
        public string Url
        {
            get
            {
                if (ParentFolder == null)
                    return Missing ? Name : string.Empty;
                string parentUrl = ParentFolder.Url;
                return parentUrl.Length == 0 ? Name : parentUrl + "/" + Name;
            }
        }

        public string ServerRelativeUrl { get { return SPUrl.Combine(ParentWeb.ServerRelativeUrl, Url); } }

        public Hashtable Properties { get { return properties; } }

        public SPFolderCollection SubFolders { get { return new SPFolderCollection(this); } }

        public SPFileCollection Files { get { return new SPFileCollection(this); } }

        public SPListItem Item { get { return Row == null ? null : new SPListItem(List, Row); } }

        public int ItemCount { get { return FolderStore.Count + FileStore.Count; } }

        /// <summary>
        /// Empty in this stub: property-bag changes take effect at once, whereas SharePoint's
        /// SPFolder.Update saves them to the server.
        /// </summary>
        public void Update()
        {
        }

        public void Delete()
        {
            if (ParentFolder == null)
                throw new SPException("The root folder of a web cannot be deleted.");
            if (List != null && List.RootFolder == this)
            {
                List.Delete();
                return;
            }
            RemoveRows();
            ParentFolder.FolderStore.Remove(this);
        }

        private void RemoveRows()
        {
            foreach (SPFolder sub in FolderStore.ToList())
                sub.RemoveRows();
            if (List != null)
                List.RowStore.RemoveAll(r => r.ParentFolder == this || r == Row);
        }

        // Moves the folder to a new web-relative or server-relative URL; for a list's root folder this moves the list.
        public void MoveTo(string strNewUrl)
        {
            string target = ParentWeb.ToWebRelative(strNewUrl);
            int slash = target.LastIndexOf('/');
            string parentPath = slash < 0 ? string.Empty : target.Substring(0, slash);
            SPFolder newParent = ParentWeb.RootFolder.Find(parentPath);
            if (newParent == null)
                throw new SPException("The folder " + parentPath + " does not exist.");
            if (newParent.Find(target.Substring(slash + 1)) != null)
                throw new SPException("A folder with the name " + target + " already exists.");
            ParentFolder.FolderStore.Remove(this);
            ParentFolder = newParent;
            Name = target.Substring(slash + 1);
            newParent.FolderStore.Add(this);
            if (Row != null)
            {
                Row.ParentFolder = newParent;
                Row.Values["FileLeafRef"] = Name;
            }
        }

        // The folder at the given path below this one, or null.
        internal SPFolder Find(string relativePath)
        {
            SPFolder folder = this;
            foreach (string part in (relativePath ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = folder.FolderStore.FirstOrDefault(f => string.Equals(f.Name, part, StringComparison.OrdinalIgnoreCase));
                if (folder == null)
                    return null;
            }
            return folder;
        }

        // Adds a child folder, with a folder item when the folder sits inside a list.
        internal SPFolder AddChild(string name)
        {
            SPFolder existing = Find(name);
            if (existing != null)
                return existing;
            SPFolder folder = new SPFolder(ParentWeb, List, this, name);
            FolderStore.Add(folder);
            if (List != null)
            {
                // The folder item goes straight into the list's rows, so no ItemAdding or
                // ItemAdded receivers run; SharePoint raises those item events when a folder is
                // created in a list.
                SPItemRow row = List.NewRow(this);
                row.Folder = folder;
                row.Values["FileLeafRef"] = name;
                row.Values["Title"] = name;
                folder.Row = row;
            }
            return folder;
        }
    }
}
