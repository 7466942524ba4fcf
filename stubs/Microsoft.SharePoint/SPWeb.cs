// Stand-in for a SharePoint web (in-memory farm): keeps its lists, folders and files, property bags, content types,
// workflow templates and associations, and sub-webs. Dispose does nothing; every handle shares the same web.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Every web here, sub-webs included, starts with these four content types of its own. In
    /// SharePoint they are defined on the root web and a sub-web reaches them through
    /// AvailableContentTypes. So here a sub-web's ContentTypes is not empty, and its
    /// AvailableContentTypes keeps its own copies, because the name check drops the parent's.
    /// </summary>
    public class SPWeb : IDisposable
    {
        internal readonly SPSiteData SiteData;
        internal readonly List<SPList> ListStore = new List<SPList>();
        internal readonly List<SPWeb> Children = new List<SPWeb>();
        internal readonly List<SPContentType> ContentTypeStore = new List<SPContentType>();
        internal readonly List<SPWorkflowAssociation> AssociationStore = new List<SPWorkflowAssociation>();
        internal readonly List<SPEventReceiverDefinition> ReceiverStore = new List<SPEventReceiverDefinition>();
        private readonly SPPropertyBag properties = new SPPropertyBag();
        private readonly Hashtable allProperties = new Hashtable();
        private readonly SPFolder rootFolder;

        internal SPWeb(SPSiteData site, SPWeb parent, string serverRelativeUrl, string title)
        {
            SiteData = site;
            ParentWeb = parent;
            ServerRelativeUrl = serverRelativeUrl;
            Title = title;
            ID = Guid.NewGuid();
            rootFolder = new SPFolder(this, null, null, string.Empty);
            WorkflowTemplates = new SPWorkflowTemplateCollection();
            ContentTypeStore.Add(new SPContentType(new SPContentTypeId("0x01"), "Item", this));
            ContentTypeStore.Add(new SPContentType(new SPContentTypeId("0x0101"), "Document", this));
            ContentTypeStore.Add(new SPContentType(new SPContentTypeId("0x0120"), "Folder", this));
            ContentTypeStore.Add(new SPContentType(new SPContentTypeId("0x01010A"), "Link to a Document", this));
        }

        public Guid ID { get; }

        public string Title { get; set; }

        public string Description { get; set; }

        // The web's regional settings locale.
        public System.Globalization.CultureInfo Locale { get; set; } = new System.Globalization.CultureInfo("en-US");

        public string Name { get { string u = ServerRelativeUrl.TrimEnd('/'); return u.Substring(u.LastIndexOf('/') + 1); } }

        public string ServerRelativeUrl { get; }

        public string Url { get { return SiteData.WebApplication.Authority + (ServerRelativeUrl == "/" ? string.Empty : ServerRelativeUrl); } }

        public bool Exists { get { return SiteData.Webs.Contains(this); } }

        public SPWeb ParentWeb { get; }

        public SPSite Site { get { return new SPSite(SiteData); } }

        public SPWebCollection Webs { get { return new SPWebCollection(Children, this); } }

        public SPListCollection Lists { get { return new SPListCollection(this); } }

        public Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(string strUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            return new Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager(this, strUrl, scope);
        }

        public bool AllowUnsafeUpdates { get; set; }

        public SPPropertyBag Properties { get { return properties; } }

        public Hashtable AllProperties { get { return allProperties; } }

        public SPFolder RootFolder { get { return rootFolder; } }

        public SPFileCollection Files { get { return rootFolder.Files; } }

        public SPFolderCollection Folders { get { return rootFolder.SubFolders; } }

        public SPContentTypeCollection ContentTypes { get { return new SPContentTypeCollection(ContentTypeStore, this, null); } }

        // The content types of this web and of the webs above it.
        public SPContentTypeCollection AvailableContentTypes
        {
            get
            {
                List<SPContentType> all = new List<SPContentType>();
                for (SPWeb web = this; web != null; web = web.ParentWeb)
                    all.AddRange(web.ContentTypeStore.Where(c => !all.Any(a => a.Name == c.Name)));
                return new SPContentTypeCollection(all, this, null);
            }
        }

        public SPWorkflowTemplateCollection WorkflowTemplates { get; }

        // Receivers of list events (ListDeleting, ListDeleted) for every list of this web.
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(ReceiverStore, null); } }

        public SPWorkflowAssociationCollection WorkflowAssociations { get { return new SPWorkflowAssociationCollection(AssociationStore, this, null); } }

        // The site workflows started on this web.
        public SPWorkflowCollection Workflows { get { return new SPWorkflowCollection(SPWorkflowManager.Of(ID)); } }

        public SPUser CurrentUser { get { return SiteData.EnsureUser(SPFarm.Local.CurrentUserLogin); } }

        public SPUserCollection SiteUsers { get { return new SPUserCollection(SiteData.Users); } }

        // The hidden list that holds one item per user of the site collection.
        public SPList SiteUserInfoList
        {
            get { return SiteData.RootWeb.ListStore.First(l => l.BaseTemplate == SPListTemplateType.UserInformation); }
        }

        public SPUser EnsureUser(string logonName)
        {
            if (string.IsNullOrEmpty(logonName))
                throw new ArgumentNullException("logonName");
            return SiteData.EnsureUser(logonName);
        }

        internal void AddUserInfoItem(SPUser user)
        {
            SPList userInfo = ListStore.FirstOrDefault(l => l.BaseTemplate == SPListTemplateType.UserInformation);
            if (userInfo == null)
                return;
            SPListItem item = userInfo.AddItemWithId(user.ID);
            item["Title"] = user.Name;
            item["Name"] = user.LoginName;
            item["EMail"] = user.Email;
            item.SystemUpdate();
        }

        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            SPList list = SiteData.RootWeb.ListStore.FirstOrDefault(l => l.BaseTemplate == typeCatalog);
            if (list == null)
                throw new SPException("The catalog " + typeCatalog + " does not exist.");
            return list;
        }

        public SPList GetList(string strUrl)
        {
            SPFolder folder = GetFolder(strUrl);
            for (SPFolder f = folder; f != null && f.Exists; f = f.ParentFolder)
            {
                if (f.List != null)
                    return f.List;
            }
            throw new FileNotFoundException("The list " + strUrl + " does not exist.");
        }

        // Finds a folder by an absolute, server-relative or web-relative URL; a folder that is not there comes back
        // with Exists false.
        public SPFolder GetFolder(string strUrl)
        {
            string relative = ToWebRelative(strUrl);
            SPFolder folder = rootFolder.Find(relative);
            return folder ?? new SPFolder(this, null, null, relative) { Missing = true };
        }

        // Finds a file by an absolute, server-relative or web-relative URL; a file that is not there comes back with
        // Exists false.
        public SPFile GetFile(string strUrl)
        {
            string relative = ToWebRelative(strUrl);
            int slash = relative.LastIndexOf('/');
            string folderPath = slash < 0 ? string.Empty : relative.Substring(0, slash);
            string name = relative.Substring(slash + 1);
            SPFolder folder = rootFolder.Find(folderPath);
            SPFile file = folder == null ? null : folder.FileStore.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            return file ?? new SPFile(this, folder, name) { Missing = true };
        }

        public string GetFileAsString(string strUrl)
        {
            SPFile file = GetFile(strUrl);
            if (!file.Exists)
                throw new FileNotFoundException("The file " + strUrl + " does not exist.");
            return Encoding.UTF8.GetString(file.OpenBinary());
        }

        internal string ToWebRelative(string url)
        {
            string path = SPUrl.ToServerRelative(url, SiteData);
            if (!(url ?? string.Empty).StartsWith("/") && !(url ?? string.Empty).Contains("://"))
                return (url ?? string.Empty).Trim('/');
            string below = SPUrl.Below(path, ServerRelativeUrl);
            return below ?? path.Trim('/');
        }

        /// <summary>
        /// The body is empty in this stub, because Title, Description and the other settings
        /// already live on this object. SharePoint's Update writes such changes to the content
        /// database.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// SharePoint refuses to delete a web that still has sub-webs, but this stub deletes it
        /// regardless. It removes only this web from the site collection's webs and its parent's
        /// children, and its sub-webs stay in the site collection's list.
        /// </summary>
        public void Delete()
        {
            SiteData.Webs.Remove(this);
            if (ParentWeb != null)
                ParentWeb.Children.Remove(this);
        }

        public void Dispose()
        {
        }
    }
}
