/*
 * Creates and fills the hidden symbols library. On the first run only,
 * CreateSymbolsDocumentLibrary builds a document library with display name and geometry type
 * columns, places them in the default view and adds a link content type that carries them; it then
 * hides the list and returns its ID. AddResourceDictionaryToLibrary uses that ID to load a symbol
 * set from the core assembly's embedded resources. It rewrites marker image URLs to point at this
 * site's support files, then saves the set as a file with the two columns filled in as metadata.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class ResourceDictionaryDocumentLibraryHelper
    {
        /// <summary>
        /// Create a document library to save symbol resource dictionary json files in it
        /// </summary>
        /// <param name="web"></param>
        /// <returns></returns>
        public static Guid CreateSymbolsDocumentLibrary(SPWeb web)
        {
            // Columns and the content type are set up only when the library is created. An
            // existing library is just hidden again, so later column changes here never reach it.
            if (!web.ListExists("Esri Maps Symbols"))
            {
                web.Lists.Add("Esri Maps Symbols", Strings.SymbolsList_Description, SPListTemplateType.DocumentLibrary);

                SPList symbolsList = web.Lists["Esri Maps Symbols"];
                if (symbolsList != null)
                {
                    if (!symbolsList.Fields.ContainsField(ListConstants.SymbolsList_Name))
                    {
                        //we are using a different title for symbols list' first field title
                        symbolsList.Fields.Add(ListConstants.SymbolsList_Name, SPFieldType.Text, true);
                    }

                    if (!symbolsList.Fields.ContainsField("ArcGISSymbolsDisplayName"))
                    {
                        // Fields are added under fixed internal names and then given titles from
                        // ListConstants. Code and file metadata use the internal names, while the
                        // titles are what is shown in the list.
                        symbolsList.Fields.Add("ArcGISSymbolsDisplayName", SPFieldType.Text, true);
                    }

                    SPField displayNameField = symbolsList.Fields.GetField("ArcGISSymbolsDisplayName");
                    if (displayNameField != null)
                    {
                        displayNameField.Title = ListConstants.SymbolsList_DisplayName;
                    }
                    displayNameField.Update();

                    var geomTypes = new StringCollection();
                    geomTypes.AddRange(new[] {ListConstants.Point, ListConstants.Polyline, ListConstants.Polygon});

                    if (!symbolsList.Fields.ContainsField("ArcGISGeometryType"))
                    {
                        // Geometry type is a required choice column limited to point, polyline and
                        // polygon, and it defaults to point.
                        symbolsList.Fields.Add("ArcGISGeometryType", SPFieldType.Choice, true, false, geomTypes);
                    }

                    SPField geomType = symbolsList.Fields.GetField("ArcGISGeometryType");
                    if (geomType != null)
                    {
                        geomType.Title = ListConstants.SymbolsList_GeometryType;
                    }
                    geomType.Update();

                    SPFieldChoice geomTypeChoiceField = symbolsList.Fields.GetField("ArcGISGeometryType") as SPFieldChoice;
                    if (geomTypeChoiceField != null)
                    {
                        geomTypeChoiceField.DefaultValue = ListConstants.Point;
                        geomTypeChoiceField.Update();
                    }
                    symbolsList.Update();

                    // Add columns into the document library view
                    SPView view = symbolsList.DefaultView;
                    view.ViewFields.Add("ArcGISSymbolsDisplayName");
                    //move display Name field next to name field
                    SPField displayNameFiled= symbolsList.Fields.GetField("ArcGISSymbolsDisplayName");
                    if (displayNameFiled != null)
                    {
                        // MoveFieldTo takes a zero-based index, so index 2 makes display name the
                        // third view column, and index 3 then places geometry type directly after
                        // it.
                        view.ViewFields.MoveFieldTo(displayNameFiled.InternalName, 2);
                    }

                    view.ViewFields.Add("ArcGISGeometryType");
                    //move geometry type field after display name field
                    SPField geometryTypeField = symbolsList.Fields.GetField("ArcGISGeometryType");
                    if (geometryTypeField != null)
                    {
                        view.ViewFields.MoveFieldTo(geometryTypeField.InternalName, 3);
                    }
                    view.Update();

                    symbolsList.Update();

                    try
                    {
                        //the content type "Link to a Document" needs to be included into the list to make it show up in SharePoint REST API, otherwire these list would be ignored in our REST API calls.
                        //http://stackoverflow.com/questions/6436692/sharepoint-2010-client-object-model-list-missing-default-content-types
                        SPContentType linkType = new SPContentType(web.AvailableContentTypes["Link to a Document"], web.ContentTypes, ListConstants.LinkToDocumentCustomContentType);
                        if (linkType != null)
                        {
                            symbolsList.ContentTypesEnabled = true;
                            //if create such content type fail then ignore
                            SPFieldLink itemLink = new SPFieldLink(symbolsList.Fields.GetField("ArcGISSymbolsDisplayName"));
                            if (itemLink != null)
                            {
                                linkType.FieldLinks.Add(itemLink);
                            }

                            //add geometry type field
                            itemLink = new SPFieldLink(symbolsList.Fields.GetField("ArcGISGeometryType"));
                            if (itemLink != null)
                            {
                                linkType.FieldLinks.Add(itemLink);
                            }

                            // The site-level content type is added to the web only if no content
                            // type with that name exists there yet.
                            SPContentType existingLinkType = web.AvailableContentTypes[ListConstants.LinkToDocumentCustomContentType];
                            if (existingLinkType == null)
                            {
                                web.ContentTypes.Add(linkType);
                                linkType.Update();
                                web.Update();
                            }
                            else
                            {
                                linkType = existingLinkType;
                            }

                            symbolsList.ContentTypes.Add(linkType);
                            symbolsList.Update();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex);
                    }
                }
            }

            //hidden it
            SPList list = web.Lists["Esri Maps Symbols"];
            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }

            return list.ID;
        }

        /// <summary>
        /// Add a resource dictionary entry to a library
        /// </summary>
        /// <param name="web"></param>
        /// <param name="listGuid"></param>
        /// <param name="entry">null if the entry is not valid</param>
        public static void AddResourceDictionaryToLibrary(SPWeb web, Guid listGuid, SymbolResourceDictionaryEntry entry)
        {
            SPDocumentLibrary docLibrary = web.Lists[listGuid] as SPDocumentLibrary;

            // The method returns without saving anything for a list that is not a document
            // library, a null entry or an entry without a path.
            if (docLibrary == null || entry == null || String.IsNullOrEmpty(entry.Path))
            {
                return;
            }

            string jsonContent = null;
            try
            {
                Assembly coreAssembly = typeof(SymbolConfigProvider).Assembly;
                string path = entry.Path;
                // The resource name is the core namespace prefix plus the path with slashes turned
                // into dots. For example, the path Symbols/Marker.json reads
                // ESRI.ArcGIS.Mapping.Core.Embedded.Symbols.Marker.json. A missing resource makes
                // the reader throw; that error is logged and nothing is saved.
                using (Stream stream = coreAssembly.GetManifestResourceStream("ESRI.ArcGIS.Mapping.Core.Embedded." + path.Replace("/", ".")))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        jsonContent = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }

            if (String.IsNullOrEmpty(jsonContent))
            {
                return;
            }

            // Only marker symbol sets carry image URLs that need rewriting.
            if (entry.GeometryType == GeometryType.MarkerSymbol)
            {
                jsonContent = processMarkerSymbolsWithImage(jsonContent, web.Url);
            }

            var spFolder = web.GetFolder(docLibrary.Title);
            if (spFolder != null)
            {
                //use dictionary to set meta data
                Hashtable properties = new Hashtable();
                // The hashtable keys are the internal column names, so the saved file gets its
                // geometry type and display name in the same add call.
                properties.Add("ArcGISGeometryType", entry.GeometryType.ToString());
                properties.Add("ArcGISSymbolsDisplayName", entry.DisplayName);

                SPUser currentUser = null;
                if (web != null)
                {
                    currentUser = (SPUser) web.CurrentUser;
                }
                if (currentUser != null)
                {
                    string loginName = currentUser.LoginName;
                }

                spFolder.Files.Add(entry.Path.Replace("Symbols/", ""), Encoding.UTF8.GetBytes(jsonContent),
                                    properties, currentUser, currentUser, DateTime.Now.ToUniversalTime(),
                                    DateTime.Now.ToUniversalTime(), true);
            }
        }

        /// <summary>
        /// Rewrites the url of each picture marker symbol, whose type is esriPMS, into a link built
        /// by FrameworkFilesSharedDocumentsListHelper.GetFilePath. Other symbols pass through
        /// unchanged, and the whole array is serialized again. The JSON must be an array of
        /// objects, each with an id and a symbol object.
        /// </summary>
        private static string processMarkerSymbolsWithImage(String resourceDictionaryJson, string webUrl)
        {
            bool isSandbox = SPCoreUtility.IsSandbox();
            JavaScriptSerializer jss = new JavaScriptSerializer();
            var list = jss.DeserializeObject(resourceDictionaryJson) as System.Collections.Generic.IEnumerable<object>;
            foreach (var o in list)
            {
                var dic = o as System.Collections.Generic.IDictionary<string, object>;
                var id = dic["id"];
                var symbol = dic["symbol"] as System.Collections.Generic.IDictionary<string, object>;
                if (symbol != null && symbol.ContainsKey("type") && symbol.ContainsKey("url") && (symbol["type"] as string) == "esriPMS")
                {
                    string url = symbol["url"] as string;
                    if (!String.IsNullOrEmpty(url))
                    {
                        if (isSandbox)
                        {
                            //for Sandbox the path is like /ArcGISFrameworkFiles/Lib/###, so drop the first folder of the path
                            int lastSep = url.IndexOf("/", 1, StringComparison.Ordinal);
                            if (lastSep > 0)
                            {
                                var partialUrl = url.Substring(lastSep + 1);
                                symbol["url"] = FrameworkFilesSharedDocumentsListHelper.GetFilePath(partialUrl);
                            }
                        }
                        else
                        {
                            // In a full install only the leading slashes are removed, so
                            // /Lib/pin.png becomes the layouts path ending in
                            // ESRI.ArcGIS.Mapping.SharePoint/Lib/pin.png.
                            symbol["url"] = FrameworkFilesSharedDocumentsListHelper.GetFilePath(url.TrimStart(new[]{'/'}));
                        }
                       
                    }
                }
            }
            return jss.Serialize(list);
        }
    }
}
