/*
 * Provisions and tears down the map component's site-level content as the feature is activated or
 * deactivated. Activation first renames legacy list titles, so the later create-or-populate
 * helpers find the new names. It then loads the default configuration store and seeds connection,
 * locator, base-map, settings, extension, symbol, configuration-file and printing lists and
 * libraries from it. After that it re-attaches the connect site workflow on every web of the site
 * collection and adds a user-info field. Deactivation removes only gallery web parts and workflow
 * associations, leaving user data in place.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using System.Xml.Linq;
using System.Web;
using ESRI.ArcGIS.Mapping.Core;
using System.Collections.Generic;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using System.Reflection;
using System.IO;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public class MapWebPartFeatureReceiverBase : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {

            // Without a parent there is nothing to provision, so activation returns quietly.
            if (properties == null || properties.Feature == null || properties.Feature.Parent == null)
            {
                return;
            }

            // The cast requires a site-scoped feature; any other parent throws here, before the
            // try block that logs errors.
            SPSite site = (SPSite)properties.Feature.Parent;

            try
            {
                // This web is not disposed in this method, unlike the webs enumerated from AllWebs
                // further down; every list operation below targets it.
                SPWeb spWeb = site.GetSPWebNoDisposeRequired();

                #region Rename old named lists
                // Rename ArcGIS Mapping named lists to Esri Maps named lists like (ArcGIS Mapping Base Maps -> Esri Maps Base Maps).
                // (ArcGIS Printing Files -> Esri Maps Printing Files)
                spWeb.RenameList("ArcGIS Mapping Base Maps", "Esri Maps Base Maps");
                spWeb.RenameList("ArcGIS Mapping Connections", "Esri Maps Connections");
                spWeb.RenameList("ArcGIS Mapping Locators", "Esri Maps Locators");
                spWeb.RenameList("ArcGIS Printing Files", "Esri Maps Printing Files");
                spWeb.RenameList("ArcGIS Mapping Symbols", "Esri Maps Symbols");                
                spWeb.RenameList("ArcGIS Mapping Configuration Files", "Esri Maps Configuration Files");
                #endregion

                // The extensions library is renamed through its own helper rather than RenameList.
                ExtensionsSharedDocumentsListHelper.RenameOldExtensibilityToArcGISMappingExtensions(spWeb,
                                                                                                    "Esri Maps Extensions",
                                                                                                    "ArcGIS Mapping Extensions");

                // Default configuration file in installation folder
                ConfigurationStore configurationStore = null;
                // The store supplies the locators, base maps and service settings the helpers
                // below seed from; without it nothing further can be provisioned, so activation
                // fails.
                configurationStore = (new ESRI.ArcGIS.Mapping.Core.ConfigurationStoreProvider()).GetConfigurationStore();

                if (configurationStore == null)
                {
                    throw new System.Exception(Strings.RetrieveDefaultStoreFailMessage);
                }

                // create definition list for connections
                // these lists provide sharepoint some predefined UI views for update
                ConnectionsProvider connectionProvider = new ConnectionsProvider();
                List<Connection> connections = null;
                // Use the Core to get ALL connections
                connections = connectionProvider.GetConnections();

                ConnectionsListHelper.AddConnectionsList(spWeb, connections);
                LocatorConfigurationListHelper.addLocatorsConfigurationList(spWeb, configurationStore.Locators);
                BaseMapsConfigListHelper.addBaseMapConfigurationList(spWeb, configurationStore.BaseMaps);

                #region Add Extensibility files to Document Library and Extensions list
                // The returned library ID is passed straight to AddExtensions, so the extensions
                // land in this same library.
                Guid librayID = ExtensionsSharedDocumentsListHelper.CreateExtentionsDocumentLibrary(spWeb);

                // add extensions from config.xml
                ExtensionsSharedDocumentsListHelper.AddExtensions(spWeb, librayID);
                #endregion

                // add Extensibility JS Libraries
                ExtensionsSharedDocumentsListHelper.CreateJSExtentionsList(spWeb);
                ExtensionsSharedDocumentsListHelper.CreateJSExtentionsDocumentLibrary(spWeb);

                // The proxy page address is built from the server's machine name and the hive
                // prefix, then stored in the settings list along with the store's service
                // settings.
                String proxyPage = "http://" + System.Environment.MachineName + "/_layouts/" + SharepointUtils.GetHivePrefix() + "ESRI.ArcGIS.Mapping.SharePoint/pages/proxy.ashx";
                ConfigurationSettingsListHelper.addConfigurationSettingList(
                    spWeb,
                    configurationStore.GeometryService,
                    configurationStore.ArcGISConnection,
                    proxyPage,
                    configurationStore.BingMapsAppId);

                SymbolConfigProvider symbolConfigProvider = new SymbolConfigProvider();
                IEnumerable<SymbolResourceDictionaryEntry> symbolDictionaryDescription = symbolConfigProvider.GetSymbolResourceDictionaryEntries();

                // create a doc library for symbol resource dictionary
                Guid symbolLibId = ResourceDictionaryDocumentLibraryHelper.CreateSymbolsDocumentLibrary(spWeb);
                // Every symbol dictionary entry is written into the library just created.
                foreach (SymbolResourceDictionaryEntry symbolEntry in symbolDictionaryDescription)
                {
                    // populate default resource dictionaries and unit SVG into the document library
                    ResourceDictionaryDocumentLibraryHelper.AddResourceDictionaryToLibrary(spWeb, symbolLibId, symbolEntry);
                }

                string esriConnectionsettingsFile = new ESRI.ArcGIS.Mapping.Core.ConfigurationProvider().GetConfiguration();
                string layoutSettingsFile = new ESRI.ArcGIS.Mapping.Core.LayoutFileProvider().GetDefaultLayoutFile();

                var assembly = typeof(ConfigurationProvider).Assembly;
                string toolSettingsXml = string.Empty;
                // Default tool settings come from a resource embedded in the core assembly; if the
                // name does not match, the stream is null, the reader constructor throws, and
                // activation fails.
                using (var reader = new StreamReader(assembly.GetManifestResourceStream("ESRI.ArcGIS.Mapping.Core.Embedded.DefaultTools.xml")))
                {
                    toolSettingsXml = reader.ReadToEnd();
                }

                Guid configurationFilesLibId = ConfigurationFilesSharedDocumentsListHelper.AddConfigurationFilesSharedDocumentsLibrary(spWeb);
                // An empty GUID from the library helper selects the migration path instead of
                // seeding default files.
                if (configurationFilesLibId != Guid.Empty)
                {
                    ConfigurationFilesSharedDocumentsListHelper.AddDefaultConfigurationFiles(spWeb, configurationFilesLibId, esriConnectionsettingsFile, layoutSettingsFile, toolSettingsXml);
                }
                else
                {
                    // Itemize configuration settings into lists for web part edit project to consume. (Only for 2007)
                    // This is to handle 2007 format upgrade to 2010 format
                    // Inside this method, configuration lists are created from scratch. 
                    MigrationHelper.MigrateConfigurationLists(spWeb, esriConnectionsettingsFile, layoutSettingsFile, toolSettingsXml);
                }

                // add printing document library and add printing files
                Guid frameworkSharedDocumentLibId = PrintingDocumentsListHelper.AddFrameworkFilesSharedDocumentsLibrary(spWeb);
                // Printing files go into the library whose ID was just returned.
                PrintingDocumentsListHelper.AddDefaultPrintingFiles(spWeb, frameworkSharedDocumentLibId);

                // The connect workflow is set up only when its template is available on this web;
                // deleteEsriConnectSiteWorkflow matches the same base ID.
                SPWorkflowTemplate connectSiteWorkflowTemplate = spWeb.WorkflowTemplates.GetTemplateByBaseID(new Guid("d4d8368e-a14c-4fd5-9161-b050effb6abe"));
                if (connectSiteWorkflowTemplate != null)
                {
                    
                    // Every web in the site collection gets its own association; each SPWeb from
                    // AllWebs is a new object, so the finally block disposes it.
                    foreach (SPWeb web in site.AllWebs)
                    {
                        try
                        {
                            // The top web keeps the plain association name, while a sub-web gets
                            // its path relative to the top web appended, e.g. a web at
                            // /sites/a/team under /sites/a gets the base name followed by "
                            // (/team)".
                            string workflowTaskListName = web.Url.Equals(spWeb.Url) ? "Esri Maps Connect" : string.Format("{0} ({1})", "Esri Maps Connect", web.ServerRelativeUrl.Substring(spWeb.ServerRelativeUrl.TrimEnd('/').Length));

                            // The task and history lists are created when absent, because the
                            // association below needs both.
                            if (!(web.ListExists("Tasks")))
                            {
                                web.Lists.Add("Tasks", "Tasks", SPListTemplateType.Tasks);
                                web.Update();
                            }

                            if (!(web.ListExists("Workflow History")))
                            {
                                web.Lists.Add("Workflow History", "Workflow History", SPListTemplateType.WorkflowHistory);
                                web.Update();
                            }

                            SPList spWorkflowtasks = web.Lists["Tasks"];
                            SPList spWorkflowHistories = web.Lists["Workflow History"];

                            // Removing any earlier association first keeps repeated activations
                            // from stacking duplicates.
                            deleteEsriConnectSiteWorkflow(web);

                            SPWorkflowAssociation workflowAssociation = SPWorkflowAssociation.CreateWebAssociation(connectSiteWorkflowTemplate, workflowTaskListName, spWorkflowtasks, spWorkflowHistories);
                            // AllowManual lets users start the site workflow by hand.
                            workflowAssociation.AllowManual = true;

                            // Attach the template to the workflow in the current web
                            web.WorkflowAssociations.Add(workflowAssociation);

                            // Update the current web
                            web.Update();
                        }
                        finally
                        {
                            if (web != null)
                            {
                                web.Dispose();
                            }
                        }
                    }
                }

                SPList userInfoList = spWeb.SiteUserInfoList;
                // The field is added only when missing, so reactivation does not try to add it
                // twice.
                if (!userInfoList.Fields.ContainsField ("EsriCustomLocationType"))
                {
                    userInfoList.Fields.Add ("EsriCustomLocationType", SPFieldType.Note, false);
                }

                // The list is updated even when the field already existed.
                userInfoList.Update ();

                #region Delete obsolete web parts
                // delete the dummy part
                deletePartFromGalleryByName(site, "ArcGIS Map Web Part.webpart");
                #endregion
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, site);
                throw exception;
            }
        }

        /// <summary>
        /// Deletes every web part gallery item whose name contains the given name, a substring
        /// match rather than an exact one. Items are gathered first and deleted afterwards, so the
        /// item collection is not changed while it is being enumerated.
        /// </summary>
        private static void deletePartFromGalleryByName(SPSite site, string webPartName)
        {
            SPWeb spWeb = site.GetSPWebNoDisposeRequired();
            SPList spWebPartGallery = spWeb.GetCatalog(SPListTemplateType.WebPartCatalog);
            List<SPListItem> itemsToDelete = new List<SPListItem>();
            if (spWebPartGallery != null)
            {
                SPListItemCollection webpartItems = spWebPartGallery.Items;
                foreach (SPListItem spListItem in webpartItems)
                {
                    if (spListItem.Name.Contains(webPartName))
                    {
                        itemsToDelete.Add(spListItem);
                    }
                }
            }

            foreach (var spListItem in itemsToDelete)
            {
                spListItem.Delete();
            }
        }

        /// <summary>
        /// Removes every web part gallery item whose Group equals either of the two group names,
        /// compared case-insensitively. An item with no Group compares as unequal and stays.
        /// Deletion is deferred until after enumeration, as in deletePartFromGalleryByName.
        /// </summary>
        private static void deletePartFromGallery(SPSite site)
        {
            SPWeb spWeb = site.GetSPWebNoDisposeRequired();
            SPList spWebPartGallery = spWeb.GetCatalog(SPListTemplateType.WebPartCatalog);
            List<SPListItem> itemsToDelete = new List<SPListItem>();
            if (spWebPartGallery != null)
            {
                SPListItemCollection webpartItems = spWebPartGallery.Items;
                foreach (SPListItem spListItem in webpartItems)
                {
                    if (string.Compare((string)spListItem["Group"], "ArcGIS", true) == 0 || 
                        string.Compare((string)spListItem["Group"], "Esri Maps", true) == 0)
                    {
                        itemsToDelete.Add(spListItem);
                    }
                }
            }

            foreach (var spListItem in itemsToDelete)
            {
                spListItem.Delete();
            }
        }

        /// <summary>
        /// Removes the first association on the web that carries the connect workflow's base ID,
        /// then saves the web. Breaking right after the removal stops enumeration of a collection
        /// that was just changed, so each call removes at most one association.
        /// </summary>
        private static void deleteEsriConnectSiteWorkflow(SPWeb web)
        {
            // Remove workflow if it exists.
            foreach (SPWorkflowAssociation spAssociation in web.WorkflowAssociations)
            {
                if (spAssociation.BaseId.ToString() == "d4d8368e-a14c-4fd5-9161-b050effb6abe")
                {
                    web.WorkflowAssociations.Remove(spAssociation);
                    web.Update();
                    break;
                }
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Here the site comes from the feature itself, and a null result skips all cleanup.
            SPSite site = properties.Feature.GetSPSiteNoDisposeRequired();
            if (site != null)
            {
                deletePartFromGallery(site);

                // Each enumerated web is disposed once its association has been removed.
                foreach (SPWeb web in site.AllWebs)
                {
                    try
                    {
                        deleteEsriConnectSiteWorkflow(web);
                    }
                    finally
                    {
                        if (web != null)
                        {
                            web.Dispose();
                        }
                    }
                }
            }

            // Do not delete the data, so that user's configuration data can be preserved after upgrade.
        }

        /// <summary>
        /// Installing and uninstalling need no work; all provisioning happens on activation.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
