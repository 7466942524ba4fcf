// Stand-in for the SharePoint farm (in-memory farm for running the parts' server code without SharePoint).
//
// How a host or a test sets up the farm:
//   SPFarm.Reset();                                                  // an empty farm (optional; Local is made on first use;
//                                                                     // only while nothing else uses the farm)
//   SPSite site = SPFarm.Local.CreateSite("http://localhost/sites/a"); // registers a site collection: root web with the
//                                                                     // user information list and web part gallery
//   SPContext.Current = new SPContext(site.RootWeb);                  // the web the "request" is for
//   SPFarm.Local.CurrentUserLogin = @"DOMAIN\user";                   // who the request runs as (SPWeb.CurrentUser)
//   SPFarm.Local.Services.Add(new BdcService());                      // Server services (BCS, Secure Store) when wanted;
//   SPFarm.Local.Services.Add(new SecureStoreService());              // without them the farm is a Foundation farm
//   SPFarm.Local.RegisterFieldType("MyFieldType", typeof(MyField));   // a custom field type (fldtypes XML)
//   site.RootWeb.WorkflowTemplates.Add(new SPWorkflowTemplate(...));  // workflow templates the features install
//   bdcService.ImportModel(bdcmXml);                                  // an external content type's BDC model
//   SPDiagnosticsServiceBase.WrittenTraces                            // what was written to the trace log
// After that, new SPSite(url) finds the site collection for any URL at or below the registered one, and every
// handle shares the same webs, lists, items and files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        private static SPFarm local;
        private static readonly object gate = new object();
        private readonly List<SPSiteData> sites = new List<SPSiteData>();
        private readonly Dictionary<string, Type> fieldTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        private SPFarm()
        {
            Id = Guid.NewGuid();
            Services = new SPServiceCollection(this);
            WebService = new SPWebService(this);
            Services.Add(WebService);
            CurrentUserLogin = @"SHAREPOINT\system";
        }

        public static SPFarm Local
        {
            get
            {
                lock (gate)
                {
                    return local ?? (local = new SPFarm());
                }
            }
        }

        // Starts over with an empty farm.
        public static void Reset()
        {
            lock (gate)
            {
                local = null;
            }
        }

        public Guid Id { get; }

        public string Name { get { return "SharePoint_Config"; } }

        public SPServiceCollection Services { get; }

        internal SPWebService WebService { get; }

        // The login of the user requests run as; SPWeb.CurrentUser is this user, added to the site on first use.
        public string CurrentUserLogin { get; set; }

        // Registers a site collection at an absolute URL (its web application is made for the URL's scheme, host and
        // port when there is none yet) and returns it.
        public SPSite CreateSite(string url)
        {
            Uri uri = new Uri(url.TrimEnd('/') + "/");
            string authority = uri.GetLeftPart(UriPartial.Authority);
            string path = Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');
            if (path.Length == 0)
                path = "/";
            lock (gate)
            {
                if (sites.Any(s => string.Equals(s.WebApplication.Authority, authority, StringComparison.OrdinalIgnoreCase) && string.Equals(s.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase)))
                    throw new SPException("A site collection already exists at " + url + ".");
                SPWebApplication webApp = WebService.WebApplicationStore.FirstOrDefault(w => string.Equals(w.Authority, authority, StringComparison.OrdinalIgnoreCase));
                if (webApp == null)
                {
                    webApp = new SPWebApplication(this, authority, false);
                    WebService.WebApplicationStore.Add(webApp);
                }
                return AddSite(webApp, path);
            }
        }

        internal SPSite AddSite(SPWebApplication webApp, string path)
        {
            SPSiteData data = new SPSiteData();
            data.Url = webApp.Authority + (path == "/" ? string.Empty : path);
            data.ServerRelativeUrl = path;
            data.WebApplication = webApp;
            SPWeb root = new SPWeb(data, null, path, "Team Site");
            data.RootWeb = root;
            data.Webs.Add(root);
            SPList users = root.Lists.Create("User Information List", string.Empty, "_catalogs/users", SPListTemplateType.UserInformation);
            users.Hidden = true;
            root.Lists.Create("Web Part Gallery", string.Empty, "_catalogs/wp", SPListTemplateType.WebPartCatalog).Hidden = true;
            sites.Add(data);
            data.EnsureUser(CurrentUserLogin);
            return new SPSite(data);
        }

        // The site collection whose URL is the longest one at or above the given URL.
        internal SPSiteData FindSite(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return null;
            string authority = uri.GetLeftPart(UriPartial.Authority);
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            lock (gate)
            {
                return sites.Where(s => string.Equals(s.WebApplication.Authority, authority, StringComparison.OrdinalIgnoreCase)
                                        && SPUrl.Below(path, s.ServerRelativeUrl) != null)
                            .OrderByDescending(s => s.ServerRelativeUrl.Length)
                            .FirstOrDefault();
            }
        }

        internal SPSiteData FindSite(Guid id)
        {
            lock (gate)
            {
                return sites.FirstOrDefault(s => s.Id == id);
            }
        }

        internal IEnumerable<SPSiteData> SitesOf(SPWebApplication webApp)
        {
            lock (gate)
            {
                return sites.Where(s => s.WebApplication == webApp).ToList();
            }
        }

        // Tells the farm which class stands for a custom field type name.
        public void RegisterFieldType(string typeName, Type fieldClass)
        {
            fieldTypes[typeName] = fieldClass;
        }

        internal Type FindFieldType(string typeName)
        {
            Type t;
            return typeName != null && fieldTypes.TryGetValue(typeName, out t) ? t : null;
        }
    }
}
