// Stand-in for a web's lists (in-memory farm). A library is created at the URL of its title, any other list under
// "Lists/", as SharePoint does for lists added by title.
using System;
using System.Collections;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPWeb Web { get { return web; } }

        public int Count { get { return web.ListStore.Count; } }

        public SPList this[int index] { get { return web.ListStore[index]; } }

        public SPList this[string strListName]
        {
            get
            {
                SPList list = TryGetList(strListName);
                if (list == null)
                    throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
                return list;
            }
        }

        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = web.ListStore.FirstOrDefault(l => l.ID == uniqueID);
                if (list == null)
                    throw new SPException("List does not exist. The page you selected contains a list that does not exist.");
                return list;
            }
        }

        public SPList TryGetList(string listTitle)
        {
            return web.ListStore.FirstOrDefault(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The fetchMetadata argument is ignored in this stub and the same list object comes back
        /// either way, unlike SharePoint, where false returns a list whose metadata is not loaded.
        /// </summary>
        public SPList GetList(Guid uniqueID, bool fetchMetadata)
        {
            return this[uniqueID];
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            string url = SPList.IsLibrary(templateType) ? title : "Lists/" + title;
            return Add(title, description, url, templateType);
        }

        public Guid Add(string title, string description, string url, SPListTemplateType templateType)
        {
            return Create(title, description, url, templateType).ID;
        }

        internal SPList Create(string title, string description, string url, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null)
                throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            string path = url.Trim('/');
            if (web.RootFolder.Find(path) != null)
                throw new SPException("A folder with the URL " + path + " already exists.");
            SPFolder parent = web.RootFolder;
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
                parent = parent.AddChild(parts[i]);
            SPFolder root = new SPFolder(web, null, parent, parts[parts.Length - 1]);
            parent.FolderStore.Add(root);
            SPList list = SPList.IsLibrary(templateType)
                ? new SPDocumentLibrary(web, title, description, templateType, root)
                : new SPList(web, title, description, templateType, root);
            web.ListStore.Add(list);
            return list;
        }

        public void Delete(Guid uniqueID)
        {
            this[uniqueID].Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return web.ListStore.ToList().GetEnumerator();
        }
    }
}
