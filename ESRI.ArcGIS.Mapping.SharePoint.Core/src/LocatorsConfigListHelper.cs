/*
 * Reads the hidden locator list back into LocatorInfo objects and picks the locator to use by
 * default. GetAvailableLocators finds the list by title and converts each row; it returns null
 * rather than an empty list when the web or list is missing. GetDefaultLocatorInfo takes the first
 * row flagged as default and fills in a built-in North American online locator, its name and its
 * known address fields wherever values are missing. GetLocatorsForUse also returns two fixed
 * geocoding service addresses through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class LocatorsConfigListHelper
    {
        internal static List<LocatorInfo> GetLocatorsForUse(SPWeb web, out String bingMapsProductionGeocodeUrl, out String bingMapsStagingGeocodeUrl)
        {
            // The out values are fixed strings and do not depend on the web.
            bingMapsProductionGeocodeUrl = "http://dev.virtualearth.net/webservices/v1/geocodeservice/GeocodeService.svc";
            bingMapsStagingGeocodeUrl = "http://staging.dev.virtualearth.net/webservices/v1/geocodeservice/GeocodeService.svc";

            var locators = GetAvailableLocators(web);
            return locators;

        }

        /// <summary>
        /// Get available locators for users from SharePoint 
        /// </summary>
        /// <returns></returns>
        public static List<LocatorInfo> GetAvailableLocators(SPWeb web)
        {
            // Looking up a list by a title that does not exist throws, so the error is logged and
            // the method returns null.
            List<LocatorInfo> locators = null;
            SPList locatorsUrlsList = null;
            try
            {
                if (web != null)
                {
                    locatorsUrlsList = web.Lists["Esri Maps Locators"];
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
            if (locatorsUrlsList != null)
            {
                locators = getAvailableLocators(locatorsUrlsList);
            }

            return locators;
        }

        /// <summary>
        /// Rows are converted in list order. The result is null only when the list itself is null;
        /// otherwise it may be empty.
        /// </summary>
        private static List<LocatorInfo> getAvailableLocators(SPList list)
        {
            List<LocatorInfo> locators = null;
            if (list != null)
            {
                locators = new List<LocatorInfo>();
                var items = list.Items;
                foreach (SPListItem item in items)
                {
                    // An empty default-flag cell converts to false, so such a row is never picked
                    // as default.
                    var locatorInfo = new LocatorInfo
                    {
                        DisplayName = item[ListConstants.LocatorConfigList_DisplayName] as String,
                        IsDefault = Convert.ToBoolean(item[ListConstants.LocatorConfigList_IsDefault])
                    };
                    // The name comes from the title column, or from the link-title column when the
                    // list has no title field.
                    if (list.Fields.ContainsField(ListConstants.Title))
                    {
                        locatorInfo.Name = item[ListConstants.Title] as String;
                    }
                    else if (list.Fields.ContainsField(ListConstants.LinkTitle))
                    {
                        locatorInfo.Name = item[ListConstants.LinkTitle] as String;
                    }
                    // Lists created by addLocatorsConfigurationList have no type column, so their
                    // rows keep the default locator type. When the column exists, spaces are
                    // removed first, so Bing Maps is tried as BingMaps, and rows whose value names
                    // no enum member are skipped entirely.
                    if (list.Fields.ContainsField(ListConstants.LocatorConfigList_LocatorType))
                    {
                        var lt = item[ListConstants.LocatorConfigList_LocatorType] as String;
                        if (!String.IsNullOrEmpty(lt))
                        {
                            lt = lt.Replace(" ", "");
                        }
                        if (lt == null || !Enum.IsDefined(typeof(LocatorType), lt))
                        {
                            continue;
                        }
                        locatorInfo.LocatorType =
                            (LocatorType) Enum.Parse(typeof (LocatorType), lt);
                    }
                    // SPFieldUrlValue splits the stored "url, description" text, and only the URL
                    // part is kept.
                    var url = new SPFieldUrlValue(item[ListConstants.LocatorConfigList_Url] as String);
                    if (url != null)
                    {
                        locatorInfo.Url = url.Url;
                    }
                    locators.Add(locatorInfo);
                }
            }
            return locators;
        }

        /// <summary>
        /// The fallback runs in steps: first the default row, otherwise a new empty LocatorInfo. A
        /// missing URL then brings in the built-in locator's name and URL, which overwrites any
        /// name the row had.
        /// </summary>
        public static LocatorInfo GetDefaultLocatorInfo(SPWeb web)
        {
            var locatorInfos = GetAvailableLocators(web);
            LocatorInfo defaultLocator = null;
            if (locatorInfos != null)
            {
                foreach (var locatorInfo in locatorInfos)
                {
                    if (locatorInfo.IsDefault)
                    {
                        defaultLocator = locatorInfo;
                        break;
                    }
                }
            }
            if (defaultLocator == null)
            {
                defaultLocator = new LocatorInfo();
            }
            if (String.IsNullOrEmpty(defaultLocator.Url))
            {
                defaultLocator.Name = "ArcGIS Online (NA)";
                defaultLocator.Url = "http://tasks.arcgisonline.com/ArcGIS/rest/services/Locators/TA_Address_NA/GeocodeServer";
            }
            if (String.IsNullOrEmpty(defaultLocator.Name))
            {
                defaultLocator.Name = "ArcGIS Online (NA)";
            }
            // Address fields are supplied only for three known names and only when none are set;
            // any other name keeps null fields. For example, a default row named Bing Maps that
            // has its own URL gets a single Address field.
            if (defaultLocator.LocatorAddressFields == null)
            {
                if (defaultLocator.Name == "ArcGIS Online (NA)")
                {
                    if (defaultLocator.LocatorAddressFields == null)
                    {
                        defaultLocator.LocatorAddressFields = new List<LocatorAddressField>
                        {
                            new LocatorAddressField {Name = "Address"},
                            new LocatorAddressField {Name = "City" },
                            new LocatorAddressField {Name = "State"},
                            new LocatorAddressField {Name = "Zip"},
                            new LocatorAddressField {Name = "Zip4"},
                            new LocatorAddressField {Name = "Country"}
                        };
                    }
                }
                else if (defaultLocator.Name == "ArcGIS Online (EU)")
                {
                    if (defaultLocator.LocatorAddressFields == null)
                    {
                        defaultLocator.LocatorAddressFields = new List<LocatorAddressField>
                        {
                            new LocatorAddressField {Name = "Address"},
                            new LocatorAddressField {Name = "City" },
                            new LocatorAddressField {Name = "Postcode"},
                            new LocatorAddressField {Name = "Country"}
                        };
                    }
                }
                else if (defaultLocator.Name == "Bing Maps")
                {
                    if (defaultLocator.LocatorAddressFields == null)
                    {
                        defaultLocator.LocatorAddressFields = new List<LocatorAddressField>
                        {
                            new LocatorAddressField {Name = "Address"}
                        };
                    }
                }
            }
            return defaultLocator;
        }

    }
}
