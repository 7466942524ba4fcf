/*
 * Creates and maintains the hidden stores for mapping extensions. These are a document library for
 * extension assemblies, a generic list describing extensions by title, description, thumbnail and
 * URL, and a document library for extension packs. Each create method adds its list only when it
 * is missing, always makes sure it is hidden, and returns its ID. AddExtensions takes such an ID
 * and uploads bundled tool packages into that library. A rename step either turns an older library
 * into the new one or deletes it when the new one already exists, and GetExtensionAssemblieNames
 * reads back the item names.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class ExtensionsSharedDocumentsListHelper
    {
        /// <summary>
        /// Returns the ID of the existing or newly created library. Calling it again creates
        /// nothing new.
        /// </summary>
        public static Guid CreateExtentionsDocumentLibrary(SPWeb web)
        {
            if (!web.ListExists("ArcGIS Mapping Extensions"))
            {
                web.Lists.Add("ArcGIS Mapping Extensions", Core.Resources.Strings.ExtensionsSharedDocumentLibraryDescription, SPListTemplateType.DocumentLibrary);
            }

            SPList list = web.Lists["ArcGIS Mapping Extensions"];

            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }

            return list.ID;
        }

        /// <summary>
        /// Has three outcomes. If both names exist, the old one is deleted when it is a document
        /// library. If only the old one exists and it is a document library, it is retitled, hidden
        /// and its root folder is moved. If the old name does not exist, nothing changes.
        /// </summary>
        public static void RenameOldExtensibilityToArcGISMappingExtensions(SPWeb web, string oldLsitName, string newListName)
        {
            if (web.ListExists(newListName))
            {
                if (web.ListExists(oldLsitName))
                {

                    SPList oldList = web.Lists[oldLsitName];

                    if (oldList.BaseType == SPBaseType.DocumentLibrary)
                    {
                        web.Lists[oldLsitName].Delete();
                    }
                }
            }
            else
            {
                if (web.ListExists(oldLsitName))
                {
                    SPList oldList = web.Lists[oldLsitName];

                    if (oldList.BaseType == SPBaseType.DocumentLibrary)
                    {
                        oldList.Title = newListName;
                        oldList.Hidden = true;
                        oldList.Update();

                        // Changing the title does not change the library URL, so the root folder
                        // is moved as well. Replace swaps every occurrence of the old name in the
                        // folder URL for the new name.
                        oldList.RootFolder.MoveTo(oldList.RootFolder.Url.Replace(oldLsitName, newListName));
                        oldList.RootFolder.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Columns and view fields are set up only when the list is new. Title is added only if
        /// neither Title nor LinkTitle exists, and each other column only if it is missing.
        /// </summary>
        public static Guid CreateJSExtentionsList(SPWeb web)
        {
            if (!web.ListExists("Esri Maps Extensions"))
            {
                Guid docLibraryId = web.Lists.Add("Esri Maps Extensions", ESRI.ArcGIS.Mapping.SharePoint.Core.Resources.Strings.ExtensionsSharedDocumentLibraryDescription, SPListTemplateType.GenericList);
                SPList extensionsList = web.Lists[docLibraryId];

                if (extensionsList != null) // just to be safe
                {
                    if (!extensionsList.Fields.ContainsField(ListConstants.Title) && !extensionsList.Fields.ContainsField(ListConstants.LinkTitle))
                        extensionsList.Fields.Add(ListConstants.Title, SPFieldType.Text, true);

                    // Add the Description column if it is not already added
                    if (!extensionsList.Fields.ContainsField(ListConstants.Description))
                        extensionsList.Fields.Add(ListConstants.Description, SPFieldType.Note, false);

                    if (!extensionsList.Fields.ContainsField(ListConstants.ThumbnailUrl))
                        extensionsList.Fields.Add(ListConstants.ThumbnailUrl, SPFieldType.Note, false);

                    if (!extensionsList.Fields.ContainsField(ListConstants.URL))
                        extensionsList.Fields.Add(ListConstants.URL, SPFieldType.URL, false);
                }

                extensionsList.Update();

                SPView defaultview = extensionsList.DefaultView;

                if (!defaultview.ViewFields.Exists(ListConstants.Title) && !defaultview.ViewFields.Exists(ListConstants.LinkTitle))
                    defaultview.ViewFields.Add(ListConstants.Title);

                if (!defaultview.ViewFields.Exists(ListConstants.Description))
                    defaultview.ViewFields.Add(ListConstants.Description);
                if (!defaultview.ViewFields.Exists(ListConstants.ThumbnailUrl))
                    defaultview.ViewFields.Add(ListConstants.ThumbnailUrl);
                defaultview.ViewFields.Add("URL");
                defaultview.Update();
            }

            SPList list = web.Lists["Esri Maps Extensions"];

            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }

            return list.ID;
        }

        public static Guid CreateJSExtentionsDocumentLibrary(SPWeb web)
        {
            if (!web.ListExists("Esri Maps Extension Packs"))
            {
                web.Lists.Add("Esri Maps Extension Packs", Core.Resources.Strings.EsriExtensionPacksDocumentLibraryDescription, SPListTemplateType.DocumentLibrary);
            }

            SPList list = web.Lists["Esri Maps Extension Packs"];

            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }

            return list.ID;
        }

        /// <summary>
        /// Uploads three bundled tool packages into the library's root folder, passing the current
        /// user. Returns early when the ID does not resolve to a document library.
        /// </summary>
        public static void AddExtensions(SPWeb web, Guid docLibraryId)
        {
            SPDocumentLibrary docLibrary = web.Lists[docLibraryId] as SPDocumentLibrary;
            if (docLibrary == null)
                return;

            SPFolder rootFolder = web.GetFolder(docLibrary.Title);
            if (rootFolder == null)
                return;

            SPUser user = null;
            if (web != null)
                user = web.CurrentUser;
            string loginName = null;
            if (user != null)
                loginName = user.LoginName;

            ListHelperUtility.AddBinaryFileToFolder(rootFolder, user, ListConstants.QUERY_RELATED_RECORDS_TOOL_XAP_NAME);

            ListHelperUtility.AddBinaryFileToFolder(rootFolder, user, ListConstants.MEASURE_TOOL_XAP_NAME);

            ListHelperUtility.AddBinaryFileToFolder(rootFolder, user, ListConstants.PRINT_TOOL_XAP_NAME);
        }

        /// <summary>
        /// Returns null, not an empty list, when the library is missing. Otherwise it returns the
        /// file name of every item in list order.
        /// </summary>
        public static List<string> GetExtensionAssemblieNames(SPWeb web)
        {
            if (!web.ListExists("ArcGIS Mapping Extensions"))
            {
                return null;
            }
            List<string> dllNames = new List<string>();
            SPList docLibrary = web.Lists["ArcGIS Mapping Extensions"];
            SPListItemCollection docItems = docLibrary.Items;
            foreach (SPListItem docItem in docItems)
            {
                dllNames.Add(docItem.Name);
            }
            return dllNames;
        }
    }
}
