// Stand-in for a folder's sub-folder collection (in-memory farm).
using System;
using System.Collections;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPFolderCollection : IEnumerable
    {
        private readonly SPFolder parent;

        internal SPFolderCollection(SPFolder parent)
        {
            this.parent = parent;
        }

        public int Count { get { return parent.FolderStore.Count; } }

        public SPFolder this[int index] { get { return parent.FolderStore[index]; } }

        public SPFolder this[string urlOfFolder]
        {
            get
            {
                SPFolder folder = parent.Find(urlOfFolder);
                if (folder == null)
                    throw new ArgumentException("The folder " + urlOfFolder + " does not exist.");
                return folder;
            }
        }

        // Adds a folder by name, or by a path whose parent folders exist.
        public SPFolder Add(string strUrl)
        {
            string path = strUrl.Contains("/") || strUrl.Contains("://") ? parent.ParentWeb.ToWebRelative(strUrl) : SPUrl.Combine(parent.Url, strUrl).TrimStart('/');
            int slash = path.LastIndexOf('/');
            SPFolder target = parent.ParentWeb.RootFolder.Find(slash < 0 ? string.Empty : path.Substring(0, slash));
            if (target == null)
                throw new SPException("The folder " + path + " cannot be created: its parent does not exist.");
            return target.AddChild(path.Substring(slash + 1));
        }

        public void Delete(string strUrl)
        {
            this[strUrl].Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return parent.FolderStore.ToList().GetEnumerator();
        }
    }
}
