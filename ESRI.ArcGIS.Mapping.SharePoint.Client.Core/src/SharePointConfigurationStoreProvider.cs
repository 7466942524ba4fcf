/*
 * Supplies the mapping application's configuration store (base maps, locators and a geometry
 * service URL) from one of three sources, chosen in GetConfigurationStoreAsync. A store already
 * held in ConfigurationStore is returned at once. In sandbox mode, a store holding one fixed
 * online locator is built and kept there. Otherwise the base provider's load is started, and three
 * SharePoint lists on RootSiteUrl are queried in a single batched request. The returned rows are
 * converted by toBaseMapInfo and toLocatorInfo and reported through Dispatcher, while a failed
 * request or conversion falls back to the base provider's load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint.Client;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Resources;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public class SharePointConfigurationStoreProvider : FileConfigurationStoreProvider
    {
        public string RootSiteUrl {get; set;}
        public string SiteUrl { get; set; }
        /// <summary>
        /// When non-null, this ends every load at the first branch. Only the sandbox path assigns
        /// it, so a store built from the lists is not kept and is rebuilt on each call.
        /// </summary>
        public ConfigurationStore ConfigurationStore { get; set; }
        /// <summary>
        /// Selects the sandbox path, where the configuration lists may be out of reach. It must be
        /// set before GetConfigurationStoreAsync is called.
        /// </summary>
        public bool IsSandbox { get; set; }
        /// <summary>
        /// Needed by the list path: handleQueryResponse posts its completion event through this. A
        /// null value makes that step throw, and the catch then runs the fallback.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
        
        public SharePointConfigurationStoreProvider() { }
        
        /// <summary>
        /// Both URLs must be non-empty, or ArgumentNullException is thrown with a localized
        /// message. The configuration lists are read from RootSiteUrl, while SiteUrl is only
        /// stored.
        /// </summary>
        public SharePointConfigurationStoreProvider(string rootSiteUrl, string siteUrl)
        {
            if (!IsSandbox)
            {
                if(string.IsNullOrEmpty(rootSiteUrl))
                    throw new ArgumentNullException(Strings.ExceptionRootSiteUrl);
                if (string.IsNullOrEmpty(siteUrl))
                    throw new ArgumentNullException(Strings.ExceptionSiteUrl);
            }
            RootSiteUrl = rootSiteUrl;
            SiteUrl = siteUrl;
        }

        public override void GetConfigurationStoreAsync(object userState)
        {
            //In case the client already has a configuration store in memory - no need to go to the server.
            if (ConfigurationStore != null)
            {
                // With a store in memory, completion is raised synchronously on the caller's
                // thread, with no server round trip.
                OnGetConfigurationStoreCompleted(new GetConfigurationStoreCompletedEventArgs() { ConfigurationStore = ConfigurationStore, UserState = userState });
            }
            else if (IsSandbox)
            {
                //If we are deploying in a sandbox, then use the ArcGIS Online locator for now
                LocatorInfo locator = new LocatorInfo()
                {
                    Url = "http://tasks.arcgisonline.com/ArcGIS/rest/services/Locators/TA_Address_NA/GeocodeServer",
                    Name = "ArcGIS Online",
                    DisplayName = "ArcGIS Online",
                    LocatorType = LocatorType.ArcGIS
                };
                // This branch runs only when ConfigurationStore was null, so a fresh store is
                // created and cached. Later calls take the first branch, so the locator is added
                // only once.
                if (ConfigurationStore == null)
                    ConfigurationStore = new ConfigurationStore();
                if (ConfigurationStore.Locators == null)
                    ConfigurationStore.Locators = new List<LocatorInfo>();
                ConfigurationStore.Locators.Add(locator);
                OnGetConfigurationStoreCompleted(new GetConfigurationStoreCompletedEventArgs() { ConfigurationStore = ConfigurationStore, UserState = userState });
            }
            else
            {
                // The base provider's own load is started before the SharePoint lists are queried.
                base.GetConfigurationStoreAsync(userState);

                getConfigurationStoreFromLists(userState);
            }
        }

        #region Private Methods

        /// <summary>
        /// Reads values from configuration lists if it exists.
        /// The configuration lists will NOT exist if the site is in a sandbox
        /// and the sandboxed solution does not have access to list outside the site
        /// collection.
        /// </summary>
        /// <param name="userState"></param>
        private void getConfigurationStoreFromLists(object userState)
        {
            // All three lists are read from the root site, not SiteUrl, through one client
            // context, so they travel in one server request.
            ClientContext ctx = new ClientContext(RootSiteUrl);
            Web web = ctx.Web;
            ListCollection lists = web.Lists;
            List baseMapList = lists.GetByTitle("Esri Maps Base Maps");
            List locatorsList = lists.GetByTitle("Esri Maps Locators");
            List settingsList = lists.GetByTitle(ListConstants.ConfigurationSettingList);
            
            //Build CAML query
            ListItemCollection baseMapItems = baseMapList.GetItems(SharepointUtils.BuildCamlQuery(new string[] { ListConstants.Title, ListConstants.BaseMapConfigList_DisplayName, ListConstants.BaseMapConfigList_BaseMapType, ListConstants.BaseMapConfigList_Url, ListConstants.BaseMapConfigList_ThumbnailImage }, null, null, null));
            // Each query asks only for the fields named in its array. The conversion methods read
            // values by these same names, so a newly mapped column must be added here too.
            ListItemCollection locatorsItems = locatorsList.GetItems(SharepointUtils.BuildCamlQuery(new string[] { ListConstants.Title, ListConstants.LocatorConfigList_DisplayName, ListConstants.LocatorConfigList_LocatorType, ListConstants.LocatorConfigList_Url, ListConstants.LocatorConfigList_Description, ListConstants.LocatorConfigList_IsDefault, ListConstants.LocatorConfigList_AddressFields }, null, null, null));
            // Builds a CAML Where clause that matches the settings row whose Title equals
            // GeometryService; it is passed as the where argument of the query below.
            StringBuilder geometryQuery = new StringBuilder();
            geometryQuery.Append("<Where>");
            geometryQuery.Append("<Eq>");
            geometryQuery.Append(string.Format("<FieldRef Name='{0}' />", ListConstants.Title));
            geometryQuery.Append("<Value Type='Text'>GeometryService</Value>");
            geometryQuery.Append("</Eq>");
            geometryQuery.Append("</Where>");
            ListItemCollection geometryServicesItems = settingsList.GetItems(SharepointUtils.BuildCamlQuery(new string[] { ListConstants.Title, ListConstants.ConfigurationSettingList_Value}, null, geometryQuery.ToString(), null));

            // Load only queues the collections; nothing is fetched until ExecuteQueryAsync sends
            // the batch.
            ctx.Load(baseMapItems);
            ctx.Load(locatorsItems);
            ctx.Load(geometryServicesItems);

            // The callbacks may arrive on a background thread. The success path marshals its event
            // through Dispatcher inside handleQueryResponse, while the failure path calls
            // handleError directly.
            ctx.ExecuteQueryAsync((o, e) =>
                {
                    handleQueryResponse(userState, baseMapItems, locatorsItems, geometryServicesItems);
                },
                (o, e) =>
                {
                    handleError(userState, e.Exception);
                });
        }

        /// <summary>
        /// The exception is not used; recovery simply reruns the base provider's load, so the
        /// caller is served from there instead.
        /// </summary>
        private void handleError(object userState, Exception ex)
        {
            base.GetConfigurationStoreAsync(userState);
        }
        private void handleQueryResponse(object userState, ListItemCollection baseMapItems, ListItemCollection locatorsItems, ListItemCollection geometryServicesItems)
        {
            try
            {
                // A new store is built for each response rather than updating ConfigurationStore.
                // The null checks make sure the collections exist before they are filled.
                ConfigurationStore store = new ConfigurationStore();
                if (store.BaseMaps == null)
                    store.BaseMaps = new ObservableCollection<BaseMapInfo>();
                if (store.Locators == null)
                    store.Locators = new List<LocatorInfo>();
                // Only the first matching settings row is read. A missing Value, a null Value or a
                // non-string Value leaves GeometryService null.
                if (store.GeometryService == null && geometryServicesItems.Count > 0)
                {
                    object value;
                    if (geometryServicesItems[0].FieldValues.TryGetValue(ListConstants.ConfigurationSettingList_Value, out value))
                    {
                        if (value != null)
                        {
                            store.GeometryService = value as string;
                        }
                    }
                }
                // Every base-map row becomes an entry even when some of its fields are missing,
                // whereas locator rows rejected by toLocatorInfo are dropped.
                store.BaseMaps.Clear();
                foreach (ListItem baseMapItem in baseMapItems)
                {
                    store.BaseMaps.Add(toBaseMapInfo(baseMapItem));
                }
                store.Locators.Clear();
                foreach (ListItem locatorItem in locatorsItems)
                {
                    LocatorInfo locator = toLocatorInfo(locatorItem);
                    if (locator != null)
                        store.Locators.Add(locator);
                }
                // Completion is posted to Dispatcher so handlers run on its thread. An exception
                // thrown inside the posted delegate happens later and is not caught by this try
                // block.
                Dispatcher.BeginInvoke(() =>
                {
                    OnGetConfigurationStoreCompleted(new GetConfigurationStoreCompletedEventArgs() { ConfigurationStore = store, UserState = userState });
                });
            }
            catch (Exception ex)
            {
                handleError(userState, ex);
            }
        }

        /// <summary>
        /// Fields absent from the row leave the matching property at its default. Name prefers
        /// Title and falls back to Name.
        /// </summary>
        private BaseMapInfo toBaseMapInfo(ListItem baseMapItem)
        {
            BaseMapInfo baseMapInfo = new BaseMapInfo();
            object value;
            if (baseMapItem.FieldValues.TryGetValue(ListConstants.Title, out value))
            {
                baseMapInfo.Name = value as string;
            }
            else if (baseMapItem.FieldValues.TryGetValue(ListConstants.Name, out value))
            {
                baseMapInfo.Name = value as string;
            }
            if (baseMapItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.BaseMapConfigList_DisplayName), out value))
            {
                baseMapInfo.DisplayName = value as string;
            }
            if (baseMapItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.BaseMapConfigList_BaseMapType), out value))
            {
                // Spaces are stripped before a case-sensitive name match, so "Street Map" is
                // looked up as "StreetMap". A name that is not defined leaves BaseMapType
                // unchanged rather than rejecting the row.
                string baseMapTypeValue = value as string;
                if (baseMapTypeValue != null)
                    baseMapTypeValue = baseMapTypeValue.Replace(" ", "");
                if (baseMapTypeValue != null && Enum.IsDefined(typeof(BaseMapType), baseMapTypeValue))
                {
                    baseMapInfo.BaseMapType = (BaseMapType)Enum.Parse(typeof(BaseMapType), baseMapTypeValue, false);
                }
            }
            if (baseMapItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.BaseMapConfigList_Url), out value))
            {
                // URL columns hold FieldUrlValue objects. Only the link is kept, and a value of
                // any other type is ignored.
                FieldUrlValue v = value as FieldUrlValue;
                if (v != null)
                {
                    baseMapInfo.Url = v.Url;
                }
            }
            if (baseMapItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.BaseMapConfigList_ThumbnailImage), out value))
            {
                FieldUrlValue v = value as FieldUrlValue;
                if (v != null)
                {
                    baseMapInfo.ThumbnailImage = v.Url;
                }
            }
            return baseMapInfo;
        }

        /// <summary>
        /// Returns null, which rejects the row, when LocatorType is present but is not a defined
        /// name. A row without that field keeps the default type.
        /// </summary>
        private LocatorInfo toLocatorInfo(ListItem locatorItem)
        {
            LocatorInfo locatorInfo = new LocatorInfo();
            object value;

            if (locatorItem.FieldValues.TryGetValue(ListConstants.Title, out value))
            {
                locatorInfo.Name = value as string;
            }
            else if (locatorItem.FieldValues.TryGetValue(ListConstants.Name, out value))
            {
                locatorInfo.Name = value as string;
            }

            if (locatorItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.LocatorConfigList_DisplayName), out value))
            {
                locatorInfo.DisplayName = value as string;
            }
            // Url and Description are looked up by the raw constant, without going through
            // NormalizeFieldName.
            if (locatorItem.FieldValues.TryGetValue(ListConstants.LocatorConfigList_Url, out value))
            {
                FieldUrlValue v = value as FieldUrlValue;
                if (v != null)
                {
                    locatorInfo.Url = v.Url;
                }
            }
            if (locatorItem.FieldValues.TryGetValue(ListConstants.LocatorConfigList_Description, out value))
            {
                locatorInfo.Description = value as string;
            }
            if (locatorItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.LocatorConfigList_LocatorType), out value))
            {
                string locatorTypeValue = value as string;
                if (locatorTypeValue != null)
                    locatorTypeValue = locatorTypeValue.Replace(" ", "");
                // After spaces are removed, the match is case-sensitive. A mismatch ends the
                // conversion here, so the fields after this one are never read.
                if (locatorTypeValue != null && Enum.IsDefined(typeof(LocatorType), locatorTypeValue))
                {
                    locatorInfo.LocatorType = (LocatorType)Enum.Parse(typeof(LocatorType), locatorTypeValue, false);
                }
                else
                {
                    //Invalid value for locator
                    return null;
                }
            }
            if (locatorItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.LocatorConfigList_IsDefault), out value))
            {
                // Accepts either a boolean column value or its text form. bool.TryParse takes
                // "True" or "false" in any letter case, and text it cannot parse leaves IsDefault
                // unchanged.
                if (value is bool)
                {
                    locatorInfo.IsDefault = (bool)value;
                }
                else if (value is string)
                {
                    bool result;
                    if (bool.TryParse(value as string, out result))
                    {
                        locatorInfo.IsDefault = result;
                    }
                }
            }
            if (locatorItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.LocatorConfigList_AddressFields), out value))
            {
                // The list is created whenever the field exists, so an empty or non-string value
                // gives an empty list rather than null.
                locatorInfo.LocatorAddressFields = new List<LocatorAddressField>();
                string valueString = value as string;

                if (!string.IsNullOrEmpty(valueString))
                {
                    // Commas separate the names and empty entries are dropped, but names are not
                    // trimmed. For example, "Address,,City" gives Address and City, while
                    // "Address, City" gives "Address" and " City".
                    string[] fieldNames = valueString.Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries);
                    if (fieldNames != null)
                    {
                        foreach (string fieldName in fieldNames)
                        {
                            locatorInfo.LocatorAddressFields.Add(new LocatorAddressField()
                            {
                                Name = fieldName
                            });
                        }
                    }
                }
            }
            return locatorInfo;
        }

        #endregion
    }
}
