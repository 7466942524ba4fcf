/*
 * Creates the site's hidden base map list from the configuration store and reads it back. On the
 * first run the list gets display name, base map type, map service URL and thumbnail columns and
 * one row per base map; later runs leave the rows alone. GetBaseMaps turns each row into a
 * BaseMapInfo, reading lists made with the older column names too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// Both methods work on the base map list found by its title in the given web. Creation happens
    /// only once, and hiding is checked on every call.
    /// </summary>
    public static class BaseMapsConfigListHelper
    {
        public static void addBaseMapConfigurationList(SPWeb web, IEnumerable<BaseMapInfo> baseMaps)
        {
            // The whole block, rows included, runs only when the list is absent. An existing list
            // keeps its columns and rows, even if the base maps passed in differ.
            if (!web.ListExists(ListConstants.BaseMapConfigList))
            {
                Guid listId = web.Lists.Add(ListConstants.BaseMapConfigList, Strings.BaseMapConfigListDescription, SPListTemplateType.GenericList);
                SPList list = web.Lists[listId];
                // A generic list normally has a Title column already. One is added, as a required
                // field, only if neither Title nor LinkTitle is present.
                if (!list.Fields.ContainsField(ListConstants.Title) && !list.Fields.ContainsField(ListConstants.LinkTitle))
                {
                    list.Fields.Add(ListConstants.Title, SPFieldType.Text, true);
                }
                list.Fields.Add(ListConstants.BaseMapConfigList_DisplayName, SPFieldType.Text, false);
                // The choices are the type names, which the client parses after removing spaces.
                StringCollection types = new StringCollection();
                types.AddRange(Enum.GetNames(typeof(BaseMapType)));
                // A choice column that is not required, with the enum names as its choices.
                list.Fields.Add(ListConstants.BaseMapConfigList_BaseMapType, SPFieldType.Choice, false, false, types);
                list.Fields.Add(ListConstants.BaseMapConfigList_Url, SPFieldType.URL, false);
                list.Fields.Add(ListConstants.BaseMapConfigList_ThumbnailImage, SPFieldType.URL, false);

                if (baseMaps != null)
                {
                    SPListItemCollection items = list.Items;
                    foreach (BaseMapInfo baseMap in baseMaps)
                    {
                        SPListItem item = items.Add();
                        // Title is written only when the item has that column. A list that shows
                        // only LinkTitle gets no name here.
                        if (item.Fields.ContainsField(ListConstants.Title))
                        {
                            item[ListConstants.Title] = baseMap.Name;
                        }
                        item[ListConstants.BaseMapConfigList_DisplayName] = baseMap.DisplayName;
                        // The enum's ToString gives its name, which matches one of the choices
                        // added above.
                        item[ListConstants.BaseMapConfigList_BaseMapType] = baseMap.BaseMapType.ToString();
                        item[ListConstants.BaseMapConfigList_Url] = baseMap.Url;
                        item[ListConstants.BaseMapConfigList_ThumbnailImage] = baseMap.ThumbnailImage;
                        // Each row is saved as it is added; the list itself is saved once after
                        // all rows.
                        item.Update();
                    }
                }
                list.Update();

                SPView view = list.DefaultView;
                // The new columns are also added to the default view so they are shown in the
                // list.
                if (!view.ViewFields.Exists(ListConstants.Title) && !view.ViewFields.Exists(ListConstants.LinkTitle))
                {
                    view.ViewFields.Add(ListConstants.Title);
                }
                view.ViewFields.Add(ListConstants.BaseMapConfigList_DisplayName);
                view.ViewFields.Add(ListConstants.BaseMapConfigList_BaseMapType);
                view.ViewFields.Add(ListConstants.BaseMapConfigList_Url);
                view.ViewFields.Add(ListConstants.BaseMapConfigList_ThumbnailImage);
                view.Update();
            }

            // Runs for both new and existing lists. Update is called only when the hidden flag
            // actually changes.
            SPList baseMapList = web.Lists[ListConstants.BaseMapConfigList];
            if (!baseMapList.Hidden)
            {
                baseMapList.Hidden = true;
                baseMapList.Update();
            }
        }

        /// <summary>
        /// The base maps in list order, or null when the web has no base map list. A type that
        /// names no BaseMapType keeps the default.
        /// </summary>
        public static ObservableCollection<BaseMapInfo> GetBaseMaps(SPWeb web)
        {
            // A null web or a missing list gives null, while a list with no rows gives an empty
            // collection.
            if (web == null || !web.ListExists(ListConstants.BaseMapConfigList))
            {
                return null;
            }
            SPList list = web.Lists[ListConstants.BaseMapConfigList];
            // Falls back to the older column names. If neither the new nor the old column exists,
            // the checks below skip that value.
            string typeColumn = list.Fields.ContainsField(ListConstants.BaseMapConfigList_BaseMapType) ? ListConstants.BaseMapConfigList_BaseMapType : ListConstants.BaseMapConfigList_BaseMapType_Old;
            string urlColumn = list.Fields.ContainsField(ListConstants.BaseMapConfigList_Url) ? ListConstants.BaseMapConfigList_Url : ListConstants.BaseMapConfigList_Url_Old;

            ObservableCollection<BaseMapInfo> baseMaps = new ObservableCollection<BaseMapInfo>();
            foreach (SPListItem item in list.Items)
            {
                BaseMapInfo baseMap = new BaseMapInfo();
                // The name comes from Title, or from Name when the list has no Title column.
                if (list.Fields.ContainsField(ListConstants.Title))
                {
                    baseMap.Name = item[ListConstants.Title] as string;
                }
                else if (list.Fields.ContainsField(ListConstants.Name))
                {
                    baseMap.Name = item[ListConstants.Name] as string;
                }
                if (list.Fields.ContainsField(ListConstants.BaseMapConfigList_DisplayName))
                {
                    baseMap.DisplayName = item[ListConstants.BaseMapConfigList_DisplayName] as string;
                }
                if (list.Fields.ContainsField(typeColumn))
                {
                    string type = item[typeColumn] as string;
                    // Spaces are removed before matching, so "A B" is checked as "AB". The match
                    // is case-sensitive, so a value that differs only in case, or is not in the
                    // enum, keeps the default type.
                    if (!string.IsNullOrEmpty(type) && Enum.IsDefined(typeof(BaseMapType), type.Replace(" ", "")))
                    {
                        baseMap.BaseMapType = (BaseMapType)Enum.Parse(typeof(BaseMapType), type.Replace(" ", ""));
                    }
                }
                if (list.Fields.ContainsField(urlColumn) && item[urlColumn] != null)
                {
                    // URL columns hold "url, description"; SPFieldUrlValue splits this and keeps
                    // only the url part. For example, "u, d" gives "u".
                    baseMap.Url = new SPFieldUrlValue(item[urlColumn].ToString()).Url;
                }
                if (list.Fields.ContainsField(ListConstants.BaseMapConfigList_ThumbnailImage) && item[ListConstants.BaseMapConfigList_ThumbnailImage] != null)
                {
                    baseMap.ThumbnailImage = new SPFieldUrlValue(item[ListConstants.BaseMapConfigList_ThumbnailImage].ToString()).Url;
                }
                // Every row is added, even one whose columns were all empty or unreadable.
                baseMaps.Add(baseMap);
            }
            return baseMaps;
        }
    }
}
