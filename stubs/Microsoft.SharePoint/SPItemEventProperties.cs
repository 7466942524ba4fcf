// Stand-in for the properties of an item event (in-memory farm).
using System;

namespace Microsoft.SharePoint
{
    public class SPItemEventProperties : SPEventPropertiesBase, IDisposable
    {
        internal SPItemEventProperties(SPList list, SPListItem item, SPEventReceiverType type)
        {
            List = list;
            ListItem = item;
            EventType = type;
            ListItemId = item == null ? 0 : item.ID;
            AfterProperties = new SPItemEventDataCollection();
            BeforeProperties = new SPItemEventDataCollection();
            UserLoginName = list.ParentWeb.CurrentUser.LoginName;
        }

        public SPList List { get; }

        public SPListItem ListItem { get; }

        public int ListItemId { get; internal set; }

        public Guid ListId { get { return List.ID; } }

        public string ListTitle { get { return List.Title; } }

        public SPWeb Web { get { return List.ParentWeb; } }

        public Guid SiteId { get { return List.ParentWeb.Site.ID; } }

        public Guid WebId { get { return List.ParentWeb.ID; } }

        public string WebUrl { get { return List.ParentWeb.Url; } }

        public string RelativeWebUrl { get { return List.ParentWeb.ServerRelativeUrl; } }

        public string UserLoginName { get; }

        public SPItemEventDataCollection AfterProperties { get; }

        public SPItemEventDataCollection BeforeProperties { get; }

        public string AfterUrl { get { return ListItem == null ? null : ListItem.Url; } }

        public string BeforeUrl { get { return ListItem == null ? null : ListItem.Url; } }

        public SPWeb OpenWeb()
        {
            return List.ParentWeb;
        }

        public void Dispose()
        {
        }
    }
}
