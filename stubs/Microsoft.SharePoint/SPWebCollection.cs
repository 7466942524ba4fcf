// Stand-in for a set of webs (in-memory farm): a site collection's webs, or a web's sub-webs, where Add creates one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPWebCollection : SPInMemoryCollection<SPWeb>
    {
        private readonly SPWeb parent;

        internal SPWebCollection(List<SPWeb> webs, SPWeb parent)
            : base(webs)
        {
            this.parent = parent;
        }

        public SPWeb this[string strName]
        {
            get
            {
                SPWeb web = items.FirstOrDefault(w => string.Equals(w.Name, strName, StringComparison.OrdinalIgnoreCase)
                                                      || string.Equals(w.ServerRelativeUrl.TrimEnd('/'), strName.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
                // A name that matches no web throws here. SharePoint's indexer instead gives back
                // a web whose Exists is false.
                if (web == null)
                    throw new System.IO.FileNotFoundException("There is no Web named \"" + strName + "\".");
                return web;
            }
        }

        public SPWeb this[Guid id]
        {
            get
            {
                SPWeb web = items.FirstOrDefault(w => w.ID == id);
                if (web == null)
                    throw new System.IO.FileNotFoundException("There is no Web with the id " + id + ".");
                return web;
            }
        }

        public SPWeb Add(string strWebUrl)
        {
            return Add(strWebUrl, strWebUrl, string.Empty, 1033, "STS#0", false, false);
        }

        // Adds a sub-web below the web this collection belongs to.
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            // A collection with no parent web rejects Add in this stub. SharePoint's AllWebs
            // collection of a site collection does create webs, at a site-relative address.
            if (parent == null)
                throw new InvalidOperationException("Webs are added through a web's Webs collection.");
            string url = SPUrl.Combine(parent.ServerRelativeUrl, strWebUrl.Trim('/'));
            if (parent.SiteData.Webs.Any(w => string.Equals(w.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The Web site address \"" + url + "\" is already in use.");
            SPWeb web = new SPWeb(parent.SiteData, parent, url, strTitle) { Description = strDescription };
            parent.Children.Add(web);
            parent.SiteData.Webs.Add(web);
            return web;
        }
    }
}
