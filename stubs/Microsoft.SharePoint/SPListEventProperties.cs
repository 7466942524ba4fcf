// Stand-in for the properties of a list event (in-memory farm).
using System;

namespace Microsoft.SharePoint
{
    public class SPListEventProperties : SPEventPropertiesBase, IDisposable
    {
        internal SPListEventProperties(SPWeb web, SPList list, SPEventReceiverType type)
        {
            Web = web;
            List = list;
            EventType = type;
            ListId = list.ID;
            ListTitle = list.Title;
        }

        public SPWeb Web { get; }

        public SPList List { get; }

        public Guid ListId { get; }

        public string ListTitle { get; }

        public string WebUrl { get { return Web.Url; } }

        public Guid SiteId { get { return Web.Site.ID; } }

        public Guid WebId { get { return Web.ID; } }

        public string FieldName { get; internal set; }

        public void Dispose()
        {
        }
    }
}
