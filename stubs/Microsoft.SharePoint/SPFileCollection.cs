// Stand-in for a folder's file collection (in-memory farm). Adding a file to a library folder also adds its item,
// raising the list's item events; properties that name a list field go to the item, the rest to the file.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPFileCollection : IEnumerable
    {
        private readonly SPFolder folder;

        internal SPFileCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        public int Count { get { return folder.FileStore.Count; } }

        public SPFile this[int index] { get { return folder.FileStore[index]; } }

        public SPFile this[string urlOfFile]
        {
            get
            {
                SPFile file = folder.FileStore.FirstOrDefault(f => string.Equals(f.Name, urlOfFile, StringComparison.OrdinalIgnoreCase));
                if (file == null)
                {
                    file = folder.ParentWeb.GetFile(urlOfFile.Contains("/") ? urlOfFile : SPUrl.Combine(folder.Url, urlOfFile));
                    if (!file.Exists)
                        throw new ArgumentException("The file " + urlOfFile + " does not exist.");
                }
                return file;
            }
        }

        public SPFile Add(string urlOfFile, byte[] file)
        {
            return AddFile(urlOfFile, file, null, null, null, false);
        }

        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            return AddFile(urlOfFile, file, null, null, null, overwrite);
        }

        public SPFile Add(string urlOfFile, Stream file)
        {
            return AddFile(urlOfFile, ReadAll(file), null, null, null, false);
        }

        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            return AddFile(urlOfFile, ReadAll(file), null, null, null, overwrite);
        }

        public SPFile Add(string urlOfFile, byte[] file, Hashtable properties, bool overwrite)
        {
            return AddFile(urlOfFile, file, properties, null, null, overwrite);
        }

        /// <summary>
        /// This stub ignores timeCreated and timeLastModified. createdBy only sets the file's
        /// Author, while the item's Author and Editor come from the current user. SharePoint's Add
        /// stamps both the file and its item with the given users and times.
        /// </summary>
        public SPFile Add(string urlOfFile, byte[] file, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified)
        {
            return AddFile(urlOfFile, file, null, createdBy, modifiedBy, false);
        }

        public SPFile Add(string urlOfFile, Stream file, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified)
        {
            return AddFile(urlOfFile, ReadAll(file), null, createdBy, modifiedBy, false);
        }

        /// <summary>
        /// As in the overload above, both times are ignored here, unlike in SharePoint.
        /// </summary>
        public SPFile Add(string urlOfFile, byte[] file, Hashtable properties, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified, bool overwrite)
        {
            return AddFile(urlOfFile, file, properties, createdBy, modifiedBy, overwrite);
        }

        public void Delete(string urlOfFile)
        {
            this[urlOfFile].Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return folder.FileStore.ToList().GetEnumerator();
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        // A name lands in this folder; a path is taken relative to the web (or to the server when it starts with "/").
        private SPFile AddFile(string urlOfFile, byte[] content, Hashtable properties, SPUser createdBy, SPUser modifiedBy, bool overwrite)
        {
            SPFolder target = folder;
            string name = urlOfFile;
            if (urlOfFile.Contains("/"))
            {
                string path = folder.ParentWeb.ToWebRelative(urlOfFile);
                int slash = path.LastIndexOf('/');
                target = folder.ParentWeb.RootFolder.Find(slash < 0 ? string.Empty : path.Substring(0, slash));
                name = path.Substring(slash + 1);
                if (target == null)
                    throw new SPException("The folder of " + urlOfFile + " does not exist.");
            }
            SPFile existing = target.FileStore.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!overwrite)
                    throw new SPException("A file with the name " + existing.Url + " already exists.", unchecked((int)0x81020067));
                // An overwrite here touches the item only when properties are given, so a plain
                // overwrite leaves the item's Modified and Editor values as they were; SharePoint
                // updates them when a file is overwritten.
                existing.Content = (byte[])content.Clone();
                existing.TimeLastModified = DateTime.UtcNow;
                existing.ModifiedBy = modifiedBy ?? existing.ModifiedBy;
                ApplyProperties(existing, properties, existing.Row == null ? null : new SPListItem(target.List, existing.Row));
                return existing;
            }
            SPFile file = new SPFile(folder.ParentWeb, target, name);
            file.Content = (byte[])content.Clone();
            file.Author = createdBy;
            file.ModifiedBy = modifiedBy ?? createdBy;
            Attach(target, file, properties);
            return file;
        }

        // Puts the file into the folder and, inside a list, adds its item through the list's add path.
        internal static void Attach(SPFolder target, SPFile file, Hashtable properties)
        {
            target.FileStore.Add(file);
            if (target.List == null)
            {
                ApplyProperties(file, properties, null);
                return;
            }
            SPListItem item = new SPListItem(target.List, target);
            item.PendingFile = file;
            item["FileLeafRef"] = file.Name;
            ApplyProperties(file, properties, item);
            item.Update();
        }

        private static void ApplyProperties(SPFile file, Hashtable properties, SPListItem item)
        {
            if (properties == null)
                return;
            foreach (DictionaryEntry entry in properties)
            {
                string key = Convert.ToString(entry.Key);
                if (item != null && item.ParentList.Fields.ContainsField(key))
                    item[key] = entry.Value;
                else
                    file.Properties[key] = entry.Value;
            }
            if (item != null && item.IsStored)
                item.SystemUpdate();
        }
    }
}
