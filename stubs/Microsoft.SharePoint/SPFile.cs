// Stand-in for a SharePoint file (in-memory farm): keeps its bytes and property bag; a file in a library has one item,
// and deleting the file deletes the item through the list (raising its item events).
using System;
using System.Collections;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPFile
    {
        internal bool Missing;
        internal byte[] Content = new byte[0];
        private readonly Hashtable properties = new Hashtable();
        private SPListItem item;

        internal SPFile(SPWeb web, SPFolder folder, string name)
        {
            Web = web;
            ParentFolder = folder;
            Name = name;
            UniqueId = Guid.NewGuid();
            TimeLastModified = DateTime.UtcNow;
        }

        internal SPItemRow Row { get; set; }

        public Guid UniqueId { get; }

        public string Name { get; private set; }

        public SPWeb Web { get; }

        public SPFolder ParentFolder { get; private set; }

        public bool Exists { get { return !Missing && ParentFolder != null && ParentFolder.FileStore.Contains(this) && ParentFolder.Exists; } }

        // The web-relative URL, e.g. "Shared Documents/a.txt".
        public string Url
        {
            get
            {
                string folderUrl = ParentFolder == null ? string.Empty : ParentFolder.Url;
                return folderUrl.Length == 0 ? Name : folderUrl + "/" + Name;
            }
        }

        public string ServerRelativeUrl { get { return SPUrl.Combine(Web.ServerRelativeUrl, Url); } }

        public long Length { get { return Content.LongLength; } }

        public DateTime TimeLastModified { get; internal set; }

        public SPUser Author { get; internal set; }

        public SPUser ModifiedBy { get; internal set; }

        public Hashtable Properties { get { return properties; } }

        public SPListItem Item
        {
            get
            {
                if (Row == null)
                    throw new SPException("The file " + Url + " is not in a list.");
                if (item == null || item.Row != Row)
                    item = new SPListItem(ParentFolder.List, Row);
                return item;
            }
        }

        public byte[] OpenBinary()
        {
            EnsureExists();
            return (byte[])Content.Clone();
        }

        public Stream OpenBinaryStream()
        {
            return new MemoryStream(OpenBinary(), false);
        }

        /// <summary>
        /// Empty in this stub: property-bag changes take effect at once and nothing is written,
        /// whereas SharePoint's SPFile.Update saves the file's changes to the server.
        /// </summary>
        public void Update()
        {
        }

        public void Delete()
        {
            EnsureExists();
            if (Row != null)
                ParentFolder.List.DeleteItem(new SPListItem(ParentFolder.List, Row));
            else
                ParentFolder.FileStore.Remove(this);
        }

        // Moves the file to a web-relative or server-relative URL in an existing folder.
        public void MoveTo(string newUrl)
        {
            EnsureExists();
            string target = Web.ToWebRelative(newUrl);
            int slash = target.LastIndexOf('/');
            SPFolder folder = Web.RootFolder.Find(slash < 0 ? string.Empty : target.Substring(0, slash));
            if (folder == null)
                throw new SPException("The folder of " + newUrl + " does not exist.");
            string name = target.Substring(slash + 1);
            if (folder.FileStore.Exists(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A file with the name " + target + " already exists.");
            // The old item is dropped here, and a new one is added that has only FileLeafRef set,
            // so the item's other field values are lost; SharePoint's MoveTo keeps the file's
            // metadata with it.
            ParentFolder.FileStore.Remove(this);
            if (Row != null)
                ParentFolder.List.RowStore.Remove(Row);
            Row = null;
            ParentFolder = folder;
            Name = name;
            SPFileCollection.Attach(folder, this, null);
        }

        internal void Rename(string name)
        {
            Name = name;
        }

        private void EnsureExists()
        {
            if (!Exists)
                throw new FileNotFoundException("The file " + Url + " does not exist.");
        }
    }
}
