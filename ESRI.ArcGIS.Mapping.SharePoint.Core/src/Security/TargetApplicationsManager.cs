using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.BusinessData.SharedService;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.SPSecureStore;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    public static class TargetApplicationsManager
    {
        /// <summary>
        /// Looks up the target application by the site's associated credentials.
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public static string GetTargetApplicationIdBySite(SPSite site, PermissionsLevel permissionsLevel)
        {
            // Returns null whenever the configuration lookup fails.
            string targetApplicationId = GetSiteCollectionTargetApplicationId(site, permissionsLevel);
            return targetApplicationId;
        }

        private static readonly System.Text.RegularExpressions.Regex protocolRegex = new System.Text.RegularExpressions.Regex(@"^(https?://)?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        /// <summary>
        /// The lazy group captures the text after the opening parenthesis up to the first closing
        /// parenthesis.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex displayAppLoginNameRegex = new System.Text.RegularExpressions.Regex(@"Esri Maps App Login \((.*?)\)");
        private static readonly System.Text.RegularExpressions.Regex displayWorkflowNameRegex = new System.Text.RegularExpressions.Regex(@"Esri Maps Locate Workflow \((.*?)\)");

        /// <summary>
        /// Strips one or more trailing slashes, so host/portal// becomes host/portal.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex trailingSlashRegex = new System.Text.RegularExpressions.Regex(@"(/)+$");
        
        /// <summary>
        /// Format templates whose {0} receives the stripped portal URL. They must stay in step with
        /// the regexes above, or the portal part can no longer be extracted.
        /// </summary>
        private static readonly string EsriMapsTargetAppLoginApplicationPrefix = "Esri Maps App Login ({0})";
        private static readonly string EsriMapsTargetWorkflowApplicationPrefix = "Esri Maps Locate Workflow ({0})";

        private static readonly string SecureStoreServiceWorkflowAppDisplayName = "Esri Maps For SharePoint Locate Workflow";
        private static readonly string SecureStoreServiceAppLoginAppDisplayName = "Esri Maps For SharePoint App Login";

        /// <summary>
        /// Keeps the captured portal part under a longer label; for example, "Esri Maps App Login
        /// (host)" becomes "Esri Maps For SharePoint App Login (host)". Null or empty input, and
        /// IDs matching neither pattern, give null.
        /// </summary>
        public static string GetTargetApplicationDisplayName(string targetApplicationId)
        {
            if (!String.IsNullOrEmpty(targetApplicationId))
            {
                if (displayAppLoginNameRegex.IsMatch(targetApplicationId))
                {
                    System.Text.RegularExpressions.Match match = displayAppLoginNameRegex.Match(targetApplicationId);
                    if (match.Groups != null && match.Groups.Count >= 2)
                    {
                        return String.Format("{0} ({1})", SecureStoreServiceAppLoginAppDisplayName, match.Groups[1].Value);
                    }
                    return SecureStoreServiceAppLoginAppDisplayName;
                }

                if (displayWorkflowNameRegex.IsMatch(targetApplicationId))
                {
                    System.Text.RegularExpressions.Match match = displayWorkflowNameRegex.Match(targetApplicationId);
                    if (match.Groups != null && match.Groups.Count >= 2)
                    {
                        return String.Format("{0} ({1})", SecureStoreServiceWorkflowAppDisplayName, match.Groups[1].Value);
                    }
                    return SecureStoreServiceWorkflowAppDisplayName;
                }
            }
            return null;
        }

        public static string GetTargetApplicationPortalUrl(SPSite site, PermissionsLevel permissionsLevel)
        {
            string targetApplicationId = GetSiteCollectionTargetApplicationId(site, permissionsLevel);
            if (!String.IsNullOrEmpty(targetApplicationId))
            {
                if (displayAppLoginNameRegex.IsMatch(targetApplicationId))
                {
                    // Esri Maps App Login (http://...)
                    System.Text.RegularExpressions.Match match = displayAppLoginNameRegex.Match(targetApplicationId);
                    if (match.Groups != null && match.Groups.Count >= 2)
                    {
                        return match.Groups[1].Value; // ie http://...
                    }
                }
                else if (displayWorkflowNameRegex.IsMatch(targetApplicationId))
                {
                    // Esri Maps Locate Workflow (http://...)
                    System.Text.RegularExpressions.Match match = displayWorkflowNameRegex.Match(targetApplicationId);
                    if (match.Groups != null && match.Groups.Count >= 2)
                    {
                        return match.Groups[1].Value; // ie http://...
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A level other than AppLogin or Workflow leaves the prefix empty, so String.Format below
        /// returns an empty string rather than null.
        /// </summary>
        private static string GetSiteCollectionTargetApplicationId(SPSite site, PermissionsLevel permissionsLevel)
        {
            string targetApplicationPrefix = String.Empty;

            try
            {
                switch (permissionsLevel)
                {
                    case PermissionsLevel.AppLogin:
                        targetApplicationPrefix = EsriMapsTargetAppLoginApplicationPrefix;
                        break;
                    case PermissionsLevel.Workflow:
                        targetApplicationPrefix = EsriMapsTargetWorkflowApplicationPrefix;
                        break;
                }

                SPList list = site.RootWeb.Lists[ListConstants.ConfigurationSettingList];
                // First throws when no item is titled ArcGISConnection, and the list indexer
                // throws when the configuration list is missing; both cases reach the catch.
                SPListItem portalUrlItem = list.Items.Cast<SPListItem>().First(itemFound => object.Equals((itemFound as SPItem)[ListConstants.Title], "ArcGISConnection"));
                // A missing or non-string value falls back to ListConstants.ArcGISConnection.
                string portalUrl = (portalUrlItem as SPItem)[ListConstants.ConfigurationSettingList_Value] as String ?? ListConstants.ArcGISConnection;

                // remove trailing slash
                portalUrl = trailingSlashRegex.Replace(protocolRegex.Replace(portalUrl, ""), "");

                return String.Format(targetApplicationPrefix, portalUrl);
            }
            catch
            {
                // Every failure collapses to null, so callers cannot tell a missing list from a
                // missing item.
                return null;   
            }
        }
    }
}
