/*
 * Creates or reuses a hidden generic list of named configuration settings on a site and fills it
 * with defaults, moving values over from an older layout first. addConfigurationSettingList makes
 * sure the list exists, is hidden and has an optional multi-line value column, then passes the
 * list to populateConfigurationSettings. That method reads a map key from an old configuration
 * folder and a geometry service URL from an old list, and deletes those old sources. It then adds
 * each setting only when no item with that title exists, so repeated runs keep stored values.
 * Last, it removes a few obsolete settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class ConfigurationSettingsListHelper
    {

        /// <summary>
        /// Can run more than once: an existing list is reused, and the filling step skips titles
        /// already present. The four string arguments only serve as values for newly added items.
        /// </summary>
        public static void addConfigurationSettingList(SPWeb web, string geometryService, string ArcGISConnection, string EsriMapsProxy, string BingKey)
        {
            SPList list;
            if (web.ListExists(Core.ListConstants.ConfigurationSettingList))
            {
                list = web.Lists[Core.ListConstants.ConfigurationSettingList];
            }
            else
            {
                Guid docLibraryId = web.Lists.Add(ListConstants.ConfigurationSettingList, Core.Resources.Strings.ConfigurationSettingList_Description, SPListTemplateType.GenericList);
                list = web.Lists[docLibraryId];
            }

            // Writes only when the flag actually changes, so an already hidden list is not updated
            // again.
            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }

            if (!list.Fields.ContainsField(Core.ListConstants.ConfigurationSettingList_Value))
            {
                // Add the value column if it is not already added
                list.Fields.Add(ListConstants.ConfigurationSettingList_Value, SPFieldType.Note, false);
            }
            else
            {
                // An existing value column is made optional, the same as a column created in the
                // other branch.
                SPField alternateTextField = list.Fields[ListConstants.ConfigurationSettingList_Value];
                alternateTextField.Required = false;
                alternateTextField.Update();
            }

            // Filling has to come after the column check, because every new item writes to the
            // value column.
            populateConfigurationSettings(list, geometryService, ArcGISConnection, EsriMapsProxy, BingKey);

            list.Update();
            SPView defaultview = list.DefaultView;
            // The check stops repeated runs from adding the value column to the view a second
            // time.
            if (!defaultview.ViewFields.Exists(ListConstants.ConfigurationSettingList_Value))
                defaultview.ViewFields.Add(ListConstants.ConfigurationSettingList_Value);

            defaultview.Update();
        }

        #region migrate old configuration
        /// <summary>
        /// Returns null instead of a folder object whose Exists is false, so callers only have to
        /// test for null.
        /// </summary>
        private static SPFolder getFolderByName(SPWeb spweb, string name)
        {
            SPFolder folder = spweb.GetFolder(name);

            if (folder.Exists)
                return folder;
            return null;
        }

        /// <summary>
        /// Looks up the older list that held geometry services, or returns null when it is absent.
        /// </summary>
        private static SPList getOldGetometryServiceList(SPWeb web)
        {
            if (web.ListExists("ArcGIS Mapping Geometry Services"))
                return web.Lists["ArcGIS Mapping Geometry Services"];
            return null;
        }

        /// <summary>
        /// Reads BingKey.xml in the old folder and returns the text of the first BingMapsAppId
        /// child of the root element. A missing file or a file without that element gives null. Any
        /// failure, such as malformed XML, is caught and also gives null.
        /// </summary>
        private static string getOldBingKey(SPFolder folder)
        {
            try
            {
                SPWeb web = folder.ParentWeb;
                if (web.GetFile(folder.Url + "/BingKey.xml").Exists)
                {
                    string content = web.GetFileAsString(folder.Url + "/BingKey.xml");
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(content);
                    IEnumerable<XmlNode> keyElements = from XmlNode el in doc.DocumentElement.ChildNodes
                                              where el.LocalName == "BingMapsAppId"
                                              select el;
                    // Returns on the first match, so any later BingMapsAppId elements are ignored.
                    foreach (XmlNode item in keyElements)
                    {
                        return item.InnerText;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Takes only the first item of the old list and parses its URL field. SPFieldUrlValue
        /// splits the stored text into a URL and an optional description, and only the URL is kept.
        /// An empty list or any error gives null.
        /// </summary>
        private static string getOldGeometryServiceUrl(SPList list)
        {
            try
            {
                SPListItemCollection items = list.Items;

                if (items.Count < 1)
                    return null;

                SPListItem item = items[0];
                SPFieldUrlValue urlValue = new SPFieldUrlValue(item[Core.ListConstants.GeometryServiceList_Url] as string);

                return urlValue.Url;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the ProxyServer element under the Configuration root of ArcGISOnline.xml. If the
        /// element is missing, the indexer yields null and reading InnerText throws inside the try,
        /// so null is returned. A missing file also gives null.
        /// </summary>
        private static string getOldArcGISProxyUrl(SPFolder folder)
        {
            try
            {
                SPWeb web = folder.ParentWeb;
                if (web.GetFile(folder.Url + "/ArcGISOnline.xml").Exists)
                {
                    string content = web.GetFileAsString(folder.Url + "/ArcGISOnline.xml");
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(content);
                    XmlNode proxyUrl = doc.SelectNodes("Configuration/ProxyServer")[0];
                    return proxyUrl.InnerText;
                }
                else
                    return null;
            }
            catch
            {

                return null;
            }
        }

        /// <summary>
        /// Migration runs first so that values found in the old sources take precedence over the
        /// BingKey and geometryServiceUrl arguments. After that, each setting is added only when
        /// its title is absent. Existing items keep their values, apart from the ArcGISProxy rule
        /// below.
        /// </summary>
        public static void populateConfigurationSettings(SPList list, string geometryServiceUrl, string ArcGISConnection, string EsriMapsProxy, string BingKey)
        {
            SPWeb web = list.ParentWeb;

            string bingkey = null;
            string gsURL = null;
            string arcGISProxyUrl = null;
            SPFolder oldEsriMapsConfigurationFilesFolder = getFolderByName(web, "Esri Maps Configuration Files");
            if (oldEsriMapsConfigurationFilesFolder != null
               && oldEsriMapsConfigurationFilesFolder.Exists)
            {
                // The key is read before the file is deleted. Reversing these two steps would lose
                // the old value.
                bingkey = getOldBingKey(oldEsriMapsConfigurationFilesFolder);
                if (web.GetFile(oldEsriMapsConfigurationFilesFolder.Url + "/BingKey.xml").Exists)
                    web.GetFile(oldEsriMapsConfigurationFilesFolder.Url + "/BingKey.xml").Delete();
                // get the arcgis online proxy service url in the arcgisonline.xml
                arcGISProxyUrl = getOldArcGISProxyUrl(oldEsriMapsConfigurationFilesFolder);
                if (web.GetFile(oldEsriMapsConfigurationFilesFolder.Url + "/ArcGISOnline.xml").Exists)
                    web.GetFile(oldEsriMapsConfigurationFilesFolder.Url + "/ArcGISOnline.xml").Delete();

            }

            SPList oldGetometryService = getOldGetometryServiceList(web);
            if (oldGetometryService != null)
            {
                // The URL is read before the old list is deleted. gsURL stays null when the list
                // is absent or empty, and the GeometryService item then falls back to
                // geometryServiceUrl.
                gsURL = getOldGeometryServiceUrl(oldGetometryService);
                oldGetometryService.Delete();
            }

            #region populate the configuration list

            // add deault items into configuration setting list
            if (!list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "AllowSignInOverHttpProxy")))
            {
                // Title is set only when the list has that field, but the value column is always
                // written.
                SPListItem item = list.Items.Add();
                if (item.Fields.ContainsField(ListConstants.Title))
                    item[ListConstants.Title] = "AllowSignInOverHttpProxy";
                item[Core.ListConstants.ConfigurationSettingList_Value] = "False";
                item.Update();
            }

            if (!list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "ArcGISConnection")))
            {
                SPListItem item = list.Items.Add();
                if (item.Fields.ContainsField(ListConstants.Title))
                    item[ListConstants.Title] = "ArcGISConnection";
                item[Core.ListConstants.ConfigurationSettingList_Value] = ArcGISConnection;
                item.Update();
            }

            if (!list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "ArcGISProxy")))
            {
                SPListItem item = list.Items.Add();
                if (item.Fields.ContainsField(ListConstants.Title))
                    item[ListConstants.Title] = "ArcGISProxy";
                item[Core.ListConstants.ConfigurationSettingList_Value] = arcGISProxyUrl ?? "";
                item.Update();
            }
            else
            {
                // An existing ArcGISProxy item is cleared only when its value equals the
                // EsriMapsProxy argument; any other value is kept. Example: with EsriMapsProxy
                // "proxy.ashx" and a stored "proxy.ashx", the value becomes an empty string.
                SPListItem item = list.Items.Cast<SPListItem>().FirstOrDefault(item_ => Object.Equals(item_[Core.ListConstants.Title], "ArcGISProxy"));
                if (Object.Equals(item[Core.ListConstants.ConfigurationSettingList_Value], EsriMapsProxy))
                {
                    item[Core.ListConstants.ConfigurationSettingList_Value] = "";
                }
                item.Update();
            }

            if (!list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "EsriMapsProxy")))
            {
                SPListItem item = list.Items.Add();
                if (item.Fields.ContainsField(ListConstants.Title))
                    item[ListConstants.Title] = "EsriMapsProxy";
                // A new EsriMapsProxy item always gets the relative value proxy.ashx. The
                // EsriMapsProxy argument is not used here.
                item[Core.ListConstants.ConfigurationSettingList_Value] = "proxy.ashx";
                item.Update();
            }

            if (!list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "BingKey")))
            {
                SPListItem item = list.Items.Add();
                if (item.Fields.ContainsField(ListConstants.Title))
                    item[ListConstants.Title] = "BingKey";
                // A key moved over from BingKey.xml wins. The BingKey argument is used only when
                // no old key was found.
                item[Core.ListConstants.ConfigurationSettingList_Value] = bingkey != null ? bingkey : BingKey;
                item.Update();
            }

            // Obsolete settings are deleted here and in the two blocks below. Each block removes
            // only the first item with the given title per run.
            if (list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "LocationAnalystRoot")))
            {
                SPListItem item = list.Items.Cast<SPListItem>().FirstOrDefault(item_ => Object.Equals(item_[Core.ListConstants.Title], "LocationAnalystRoot"));

                item.Delete();
            }

            if (list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "EsriMapsWebRoot")))
            {
                SPListItem item = list.Items.Cast<SPListItem>().FirstOrDefault(item_ => Object.Equals(item_[Core.ListConstants.Title], "EsriMapsWebRoot"));
                item.Delete();
            }

            if (!list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "GeometryService")))
            {
                SPListItem item = list.Items.Add();
                if (item.Fields.ContainsField(ListConstants.Title))
                    item[ListConstants.Title] = "GeometryService";
                // Uses the same fallback as BingKey: a URL taken from the old list wins over
                // geometryServiceUrl.
                item[Core.ListConstants.ConfigurationSettingList_Value] = gsURL != null ? gsURL : geometryServiceUrl;
                item.Update();
            }


            if (list.Items.Cast<SPListItem>().Any(item => Object.Equals(item[Core.ListConstants.Title], "OAuthAppId")))
            {
                SPListItem item = list.Items.Cast<SPListItem>().FirstOrDefault(item_ => Object.Equals(item_[Core.ListConstants.Title], "OAuthAppId"));
                item.Delete();
            }

            #endregion
        }
        #endregion
    }
}
