/*
 * Server-side helpers shared by the pages, web parts and workflows: the installed SharePoint
 * version and its layouts hive prefix, the edition (Foundation has no Secure Store service), the
 * addresses of the hosted pages, the portal URL from the settings list, field lookups by type
 * name, the shape columns a location field writes to, folder creation and the signed-in user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.Office.SecureStoreService.Server;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class SharepointUtils
    {
        /// <summary>
        /// Reads the version of the SharePoint assembly this code runs against: 14 is SharePoint
        /// 2010 and 15 is SharePoint 2013; any other version gives NOT_INSTALLED.
        /// </summary>
        public static SharepointVersion GetInstalledSharePointVersion()
        {
            switch (typeof(SPFarm).Assembly.GetName().Version.Major)
            {
                case 14:
                    return SharepointVersion.SP2010;
                case 15:
                    return SharepointVersion.SP2013;
            }
            return SharepointVersion.NOT_INSTALLED;
        }

        /// <summary>
        /// SharePoint 2013 serves its layouts files under /_layouts/15/, so the prefix is "15/";
        /// SharePoint 2010 has none. Used by ListConstants' static initialiser, so it never throws.
        /// </summary>
        public static string GetHivePrefix()
        {
            return GetInstalledSharePointVersion() == SharepointVersion.SP2013 ? "15/" : string.Empty;
        }

        /// <summary>
        /// Foundation has no Secure Store service, so credentials are then kept in the settings
        /// list instead.
        /// </summary>
        public static bool IsSharePointFoundation()
        {
            SPFarm farm = SPFarm.Local;
            return farm == null || farm.Services.GetValue<SecureStoreService>(string.Empty) == null;
        }

        /// <summary>
        /// The portal URL kept as the Value of the ArcGISConnection item in the root web's
        /// settings list, or the default portal when the item or its value is missing.
        /// </summary>
        public static string GetArcGISConnectionString(SPSite site)
        {
            string value = GetConfigurationSetting(site.RootWeb, "ArcGISConnection");
            return string.IsNullOrEmpty(value) ? ListConstants.ArcGISConnection : value;
        }

        /// <summary>
        /// The Value of the web's settings list item with the given title (GeometryService,
        /// BingKey, ArcGISProxy, ArcGISConnection, ...), or null when the list or the item is missing.
        /// </summary>
        public static string GetConfigurationSetting(SPWeb web, string title)
        {
            SPList settings = web.Lists.TryGetList(ListConstants.ConfigurationSettingList);
            SPListItem item = settings == null ? null : settings.Items.Cast<SPListItem>().FirstOrDefault(i => Equals(i[ListConstants.Title], title));
            return item == null ? null : item[ListConstants.ConfigurationSettingList_Value] as string;
        }

        /// <summary>
        /// The address of the hosted page that the JS parts open in an iframe, with the given
        /// values as its query.
        /// </summary>
        public static string GetFullHostedPageUrl(Dictionary<string, string> queryParameters)
        {
            return GetFullHostedPageUrl(toQuery(queryParameters));
        }

        public static string GetFullHostedPageUrl(string query)
        {
            return getLayoutsPageUrl("pages/HostedPage.html", query);
        }

        /// <summary>
        /// The address of TokenHostedPage.aspx, which hosts the hosted page and hands it tokens.
        /// </summary>
        public static string GetFullTokenHostedPageUrl(Dictionary<string, string> queryParameters)
        {
            return getLayoutsPageUrl("pages/TokenHostedPage.aspx", toQuery(queryParameters));
        }

        /// <summary>
        /// Scheme, host and port of the current request's site, e.g. http://server:8080.
        /// </summary>
        public static string GetWebAppUrlOfCurrentSite()
        {
            return new Uri(SPContext.Current.Site.Url).GetLeftPart(UriPartial.Authority);
        }

        public static bool isGUID(string value)
        {
            Guid guid;
            return Guid.TryParse(value, out guid);
        }

        public static UserEntity GetLoggedInUserEntity()
        {
            if (SPContext.Current == null || SPContext.Current.Web == null || SPContext.Current.Web.CurrentUser == null)
            {
                return null;
            }
            SPUser user = SPContext.Current.Web.CurrentUser;
            return new UserEntity { Name = user.Name, LoginName = user.LoginName, Title = user.Name, Email = user.Email };
        }

        /// <summary>
        /// The first field whose type name matches, e.g. the list's location field, or null.
        /// </summary>
        public static SPField GetFirstFieldOfTypeName(SPList list, string typeName)
        {
            return list.Fields.Cast<SPField>().FirstOrDefault(f => f.TypeAsString == typeName);
        }

        public static int GetNumOfFieldOfTypeName(SPList list, string typeName)
        {
            return list.Fields.Cast<SPField>().Count(f => f.TypeAsString == typeName);
        }

        /// <summary>
        /// The item's value as text; see SharePointListItemGeocoder.getFieldValueForListItem.
        /// </summary>
        public static string GetFieldValueForListItem(SPListItem listItem, string fieldName)
        {
            return SharePointListItemGeocoder.getFieldValueForListItem(listItem, fieldName);
        }

        /// <summary>
        /// Adds the Note column that holds a place-name lookup's geometry as JSON.
        /// </summary>
        public static void CreateShapeColumnIfNotExists(SPList list)
        {
            if (!list.Fields.ContainsField(SPConstants.ShapeColumn))
            {
                list.Fields.Add(SPConstants.ShapeColumn, SPFieldType.Note, false);
                list.Update();
            }
        }

        /// <summary>
        /// Makes sure the X and Y columns named by the configuration exist, creating missing ones
        /// as numbers, and stores the columns' internal names back in the configuration.
        /// </summary>
        public static void CreateShapeColumnsForList(SPList list, ref LocationFieldConfiguration configuration)
        {
            string x, y;
            bool xIsText, yIsText;
            ensureShapeColumns(list, configuration, true, out x, out y, out xIsText, out yIsText);
        }

        /// <summary>
        /// Resolves the X and Y columns of the configuration's coordinate mapping (ShapeX and
        /// ShapeY when none is set). A missing column is created as a number when the
        /// configuration allows it. Gives the columns' internal names and whether each is text;
        /// false when a column is missing and cannot be created.
        /// </summary>
        public static bool EnsureShapeColumnsForListExist(SPList list, LocationFieldConfiguration configuration, out string xColumn, out string yColumn, out bool xIsText, out bool yIsText)
        {
            return ensureShapeColumns(list, configuration, configuration.CreateFieldsAutomatically, out xColumn, out yColumn, out xIsText, out yIsText);
        }

        private static bool ensureShapeColumns(SPList list, LocationFieldConfiguration configuration, bool create, out string xColumn, out string yColumn, out bool xIsText, out bool yIsText)
        {
            xColumn = null;
            yColumn = null;
            xIsText = false;
            yIsText = false;
            if (configuration.CoordinateFieldsMapping == null || !configuration.CoordinateFieldsMapping.IsConfigured)
            {
                configuration.CoordinateFieldsMapping = new CoordinateFieldsMapping { XCoordinateFieldName = SPConstants.ShapeX, YCoordinateFieldName = SPConstants.ShapeY };
            }
            SPField x = ensureNumberColumn(list, configuration.CoordinateFieldsMapping.XCoordinateFieldName, create);
            SPField y = ensureNumberColumn(list, configuration.CoordinateFieldsMapping.YCoordinateFieldName, create);
            if (x == null || y == null)
            {
                return false;
            }
            configuration.CoordinateFieldsMapping.XCoordinateFieldName = xColumn = x.InternalName;
            configuration.CoordinateFieldsMapping.YCoordinateFieldName = yColumn = y.InternalName;
            xIsText = x.Type == SPFieldType.Text || x.Type == SPFieldType.Note;
            yIsText = y.Type == SPFieldType.Text || y.Type == SPFieldType.Note;
            return true;
        }

        /// <summary>
        /// Creates every missing folder along a web-relative path such as
        /// "Esri Maps Extension Packs/Pack/images/".
        /// </summary>
        public static void EnsureFoldersExist(SPWeb web, string folderPath)
        {
            string path = string.Empty;
            foreach (string part in folderPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                path = path.Length == 0 ? part : path + "/" + part;
                if (!web.GetFolder(path).Exists)
                {
                    web.Folders.Add(path);
                }
            }
        }

        private static SPField ensureNumberColumn(SPList list, string name, bool create)
        {
            if (!list.Fields.ContainsField(name))
            {
                if (!create)
                {
                    return null;
                }
                list.Fields.Add(name, SPFieldType.Number, false);
                list.Update();
            }
            return list.Fields.GetField(name);
        }

        private static string getLayoutsPageUrl(string page, string query)
        {
            string url = SPContext.Current.Site.Url + "/_layouts/" + GetHivePrefix() + "ESRI.ArcGIS.Mapping.SharePoint/" + page;
            if (string.IsNullOrEmpty(query))
            {
                return url;
            }
            return url + (query.StartsWith("?") ? query : "?" + query);
        }

        private static string toQuery(Dictionary<string, string> queryParameters)
        {
            if (queryParameters == null)
            {
                return string.Empty;
            }
            return string.Join("&", queryParameters.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value ?? string.Empty)));
        }
    }
}
