// Stand-in for a SharePoint site collection (in-memory farm). new SPSite(url) opens the site collection that the
// host registered with SPFarm.Local.CreateSite at that URL or above it; all handles share the same webs and lists.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal readonly SPSiteData Data;

        public SPSite(string requestUrl)
        {
            Data = SPFarm.Local.FindSite(requestUrl);
            if (Data == null)
                throw new System.IO.FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
        }

        public SPSite(Guid id)
        {
            Data = SPFarm.Local.FindSite(id);
            if (Data == null)
                throw new System.IO.FileNotFoundException("The site with the id " + id + " could not be found.");
        }

        // Opens the site collection as the token's user.
        public SPSite(string requestUrl, SPUserToken userToken)
            : this(requestUrl)
        {
            UserToken = userToken;
        }

        // Opens the site collection with that id as the token's user.
        public SPSite(Guid id, SPUserToken userToken)
            : this(id)
        {
            UserToken = userToken;
        }

        public SPUserToken UserToken { get; private set; }

        public Microsoft.SharePoint.Workflow.SPWorkflowManager WorkflowManager { get { return new Microsoft.SharePoint.Workflow.SPWorkflowManager(this); } }

        internal SPSite(SPSiteData data)
        {
            Data = data;
        }

        public Guid ID { get { return Data.Id; } }

        public string Url { get { return Data.Url; } }

        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }

        public SPWebApplication WebApplication { get { return Data.WebApplication; } }

        public SPWeb RootWeb { get { return Data.RootWeb; } }

        public SPWebCollection AllWebs { get { return new SPWebCollection(Data.Webs, null); } }

        public SPWeb OpenWeb()
        {
            return Data.RootWeb;
        }

        public SPWeb OpenWeb(Guid id)
        {
            foreach (SPWeb web in Data.Webs)
            {
                if (web.ID == id)
                    return web;
            }
            throw new System.IO.FileNotFoundException("There is no Web with the id " + id + ".");
        }

        // Opens the web at a server-relative or site-relative URL.
        public SPWeb OpenWeb(string strUrl)
        {
            string path = SPUrl.ToServerRelative(strUrl, Data);
            SPWeb found = null;
            foreach (SPWeb web in Data.Webs)
            {
                if (string.Equals(web.ServerRelativeUrl.TrimEnd('/'), path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                    found = web;
            }
            if (found == null)
                throw new System.IO.FileNotFoundException("There is no Web named \"" + strUrl + "\".");
            return found;
        }

        public void Dispose()
        {
        }
    }
}
