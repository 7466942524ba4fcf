// Stand-in for a web application's site collections (in-memory farm).
using System;
using System.Collections;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPSiteCollection : IEnumerable
    {
        private readonly SPWebApplication webApp;

        internal SPSiteCollection(SPWebApplication webApp)
        {
            this.webApp = webApp;
        }

        public int Count { get { return webApp.Farm.SitesOf(webApp).Count(); } }

        // The site collection at or above an absolute or server-relative URL.
        public SPSite this[string strSiteName]
        {
            get
            {
                string url = strSiteName.Contains("://") ? strSiteName : webApp.Authority + "/" + strSiteName.TrimStart('/');
                SPSiteData data = webApp.Farm.FindSite(url);
                if (data == null || data.WebApplication != webApp)
                    throw new ArgumentException("The site " + strSiteName + " does not exist in the web application.");
                return new SPSite(data);
            }
        }

        public SPSite Add(string siteUrl, string ownerLogin, string ownerEmail)
        {
            string path = siteUrl.Contains("://") ? new Uri(siteUrl).AbsolutePath : "/" + siteUrl.Trim('/');
            // This stub does not refuse a path that already has a site collection; SharePoint's
            // Add throws in that case.
            SPSite site = webApp.Farm.AddSite(webApp, path.TrimEnd('/').Length == 0 ? "/" : path.TrimEnd('/'));
            site.RootWeb.EnsureUser(ownerLogin).Email = ownerEmail;
            return site;
        }

        public IEnumerator GetEnumerator()
        {
            return webApp.Farm.SitesOf(webApp).Select(d => new SPSite(d)).ToList().GetEnumerator();
        }
    }
}
