/*
 * Provisions the site's hidden locator list. On the first run it creates a generic list with
 * title, display name, URL and default-flag columns, fills it with the reference-type locators
 * passed in, and shows those columns in the default view. On later runs it only deletes rows for
 * two retired online address locators from the existing list. Either way, the list ends up hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    internal static class LocatorConfigurationListHelper
    {
        public static void addLocatorsConfigurationList(SPWeb web, List<LocatorInfo> locators)
        {
            if (web.ListExists("Esri Maps Locators"))
            {
                removeExpiringLocator(web.Lists["Esri Maps Locators"]);
            }
            else //if not exist, create it.
            {
                SPList locatorUrlList = null;
                Guid locatorUrlListGuid = web.Lists.Add("Esri Maps Locators",
                    Strings.LocatorConfigListDescription, SPListTemplateType.GenericList);
                // The new list is fetched again by the ID that Add returns, so that its fields can
                // be extended.
                locatorUrlList = web.Lists[locatorUrlListGuid];

                // A title column is added only when the list has neither a title field nor a
                // link-title field.
                if (!locatorUrlList.Fields.ContainsField(ListConstants.Title) &&
                    !locatorUrlList.Fields.ContainsField(ListConstants.LinkTitle))
                {
                    //we are using a different title for LocatorconfigList's first field title
                    locatorUrlList.Fields.Add(ListConstants.Title, SPFieldType.Text, true);
                }

                string displayNameField = locatorUrlList.Fields.Add(ListConstants.LocatorConfigList_DisplayName,
                    SPFieldType.Text, false);

                var types = new StringCollection();
                types.AddRange(new[] {"ArcGIS Server", "Bing Maps"});

                string urlField = locatorUrlList.Fields.Add(ListConstants.LocatorConfigList_Url, SPFieldType.URL, false);
   
                string IsDefault = locatorUrlList.Fields.Add(ListConstants.LocatorConfigList_IsDefault, SPFieldType.Boolean, false);

                // A null locator collection leaves the new list empty.
                if (locators != null)
                {
                    SPListItemCollection items = locatorUrlList.Items;

                    string locatorType;
                    foreach (LocatorInfo locator in locators)
                    {
                        locatorType = locator.LocatorType.ToString();
                        // Only reference locators are written, each recorded with the ArcGIS
                        // Server type. Locators of any other type are skipped.
                        if (locator.LocatorType == LocatorType.Reference)
                        {
                            locatorType = "ArcGIS Server";
                            addLocatorEntry(locatorUrlList, items, locator.Name, locator.Url, locatorType, locator.IsDefault);
                        }

                    }
                }
                locatorUrlList.Update();

                SPView view = locatorUrlList.DefaultView;
                // This uses the same title check as the fields, so the view never gets the title
                // column twice.
                if (!view.ViewFields.Exists(ListConstants.Title) && !view.ViewFields.Exists(ListConstants.LinkTitle))
                {
                    view.ViewFields.Add(ListConstants.Title);
                }
                view.ViewFields.Add(ListConstants.LocatorConfigList_DisplayName);
                view.ViewFields.Add(ListConstants.LocatorConfigList_Url);
                view.ViewFields.Add(ListConstants.LocatorConfigList_IsDefault);
                view.Update();
            }

            //hidden it
            SPList list = web.Lists["Esri Maps Locators"];
            // A hidden list stays out of the site's list pages. Update is called only when the
            // flag actually changes.
            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }
        }

        /// <summary>
        /// Adds and saves one row. The title is written to the title field when it exists and
        /// always to the display name column, so both show the same text.
        /// </summary>
        static void addLocatorEntry(SPList locatorUrlList, SPListItemCollection items, String title, String url, String locatorType, bool isDefault)
        {
                SPListItem NewItem;

                NewItem = items.Add();

                if (NewItem.Fields.ContainsField(ListConstants.Title))
                {
                    NewItem[ListConstants.Title] = title;
                }

                NewItem[ListConstants.LocatorConfigList_DisplayName] = title;
                NewItem[ListConstants.LocatorConfigList_Url] = url;
                NewItem[ListConstants.LocatorConfigList_IsDefault] = isDefault;
                NewItem.Update();
        }

        private static void removeExpiringLocator(SPList locatorUrlList)
        {
            // Each row's URL column is parsed and only its URL part, without any description, is
            // compared against two fixed online locator service addresses.
            var layers = from SPListItem item in locatorUrlList.Items
                         where
                             item[ListConstants.LocatorConfigList_Url] != null &&
                             (new SPFieldUrlValue(item[ListConstants.LocatorConfigList_Url].ToString()).Url ==
                                        "http://tasks.arcgisonline.com/ArcGIS/rest/services/Locators/TA_Address_EU/GeocodeServer"
                                    || new SPFieldUrlValue(item[ListConstants.LocatorConfigList_Url].ToString()).Url ==
                                        "http://tasks.arcgisonline.com/ArcGIS/rest/services/Locators/TA_Address_NA/GeocodeServer")
                         select item;
            // ToList collects the matches first, so the deletes do not change the collection being
            // enumerated.
            foreach (var item in layers.ToList())
            {
                item.Delete();
            }
            locatorUrlList.Update();
        }
    }
}
