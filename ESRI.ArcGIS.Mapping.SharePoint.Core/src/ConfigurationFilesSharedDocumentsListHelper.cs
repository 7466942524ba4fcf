/*
 * Keeps the hidden library of configuration files that the map web part loads at start: the map
 * document, the layout and the tools configuration; beside them the Location column's map document
 * (the same default map) and the colour ramp documents that the ribbon's colour scheme page reads
 * (embedded here). A new library is created and filled with the framework's defaults. A library
 * from an earlier version is brought to this version's files instead: each file that differs from
 * the new default is kept under a backup name and replaced.
 */
using System;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class ConfigurationFilesSharedDocumentsListHelper
    {
        /// <summary>
        /// Returns the ID of the library it created, or Guid.Empty when the library already
        /// existed, which tells the caller to migrate it. Either way the library ends up hidden.
        /// </summary>
        public static Guid AddConfigurationFilesSharedDocumentsLibrary(SPWeb web)
        {
            Guid libraryId = Guid.Empty;
            if (!web.ListExists(ListConstants.ConfigurationFilesSharedDocumentLibrary))
            {
                libraryId = web.Lists.Add(ListConstants.ConfigurationFilesSharedDocumentLibrary, Strings.ConfigFilesDocumentLibraryDescription, SPListTemplateType.DocumentLibrary);
            }

            SPList list = web.Lists[ListConstants.ConfigurationFilesSharedDocumentLibrary];
            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }
            return libraryId;
        }

        public static void AddDefaultConfigurationFiles(SPWeb web, Guid docLibraryId, string defaultConfigurationXml, string defaultLayoutXaml, string defaultToolsConfigurationXml)
        {
            SPDocumentLibrary library = web.Lists[docLibraryId] as SPDocumentLibrary;
            if (library == null)
            {
                return;
            }
            addFiles(library.RootFolder, web.CurrentUser, defaultConfigurationXml, defaultLayoutXaml, defaultToolsConfigurationXml);
        }

        /// <summary>
        /// Brings an existing library to this version's default files, backing up each file whose
        /// content differs.
        /// </summary>
        public static void MigrateTo21ConfigrationFiles(SPWeb web, string defaultConfigurationXml, string defaultLayoutXaml, string defaultToolsConfigurationXml)
        {
            SPList library = web.Lists[ListConstants.ConfigurationFilesSharedDocumentLibrary];
            addFiles(library.RootFolder, web.CurrentUser, defaultConfigurationXml, defaultLayoutXaml, defaultToolsConfigurationXml);
        }

        private static void addFiles(SPFolder folder, SPUser user, string configurationXml, string layoutXaml, string toolsXml)
        {
            ListHelperUtility.AddFileToFolderAndBackUpExsiting(folder, user, ListConstants.MAP_DOCUMENT_NAME, configurationXml);
            ListHelperUtility.AddFileToFolderAndBackUpExsiting(folder, user, ListConstants.DEFAULT_LAYOUT_DOCUMENT_NAME, layoutXaml);
            ListHelperUtility.AddFileToFolderAndBackUpExsiting(folder, user, ListConstants.DEFAULT_TOOLS_DOCUMENT_NAME, toolsXml);
            ListHelperUtility.AddFileToFolderAndBackUpExsiting(folder, user, ListConstants.LOCATION_FIELD_MAP_DOCUMENT_NAME, configurationXml);
            ListHelperUtility.AddFileToFolderAndBackUpExsiting(folder, user, ListConstants.DEFAULT_LINEAR_GRADIENT_BRUSHES_DOCUMENT_NAME, EmbeddedFileHelper.GetEmbeddedFileContent(ListConstants.DEFAULT_LINEAR_GRADIENT_BRUSHES_DOCUMENT_NAME));
            ListHelperUtility.AddFileToFolderAndBackUpExsiting(folder, user, ListConstants.HEAT_MAP_GRADIENT_BRUSHES_DOCUMENT_NAME, EmbeddedFileHelper.GetEmbeddedFileContent(ListConstants.HEAT_MAP_GRADIENT_BRUSHES_DOCUMENT_NAME));
        }
    }
}
