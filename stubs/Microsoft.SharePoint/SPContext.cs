// Stand-in for SharePoint's request context (in-memory farm). A host or test sets SPContext.Current to a context
// over the web that the request is for; the pages and helpers read Site and Web from it.
using System;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        [ThreadStatic] private static SPContext current;
        private static SPContext shared;

        public SPContext(SPWeb web)
        {
            Web = web;
        }

        // Current is kept per thread when set on that thread, else the one set last on any thread.
        public static SPContext Current
        {
            get { return current ?? shared; }
            set { current = value; shared = value; }
        }

        public SPWeb Web { get; }

        public SPSite Site { get { return Web == null ? null : Web.Site; } }

        public SPList List { get; set; }

        public Guid ListId { get { return List == null ? Guid.Empty : List.ID; } }

        // The server-relative url of the current item (the page a web part is on).
        public string ListItemServerRelativeUrl
        {
            get { return ListItem == null ? null : Web.ServerRelativeUrl.TrimEnd('/') + "/" + ListItem.Url; }
        }

        public SPListItem ListItem { get; set; }
    }
}
