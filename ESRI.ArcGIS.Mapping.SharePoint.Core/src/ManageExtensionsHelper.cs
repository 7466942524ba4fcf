/*
 * Registers client extensions for the current SharePoint web, either from a manifest fetched by
 * address or from an uploaded zip package. Both paths parse the manifest into an Extension, in
 * which the name is required and the description and thumbnail are optional. Both then call
 * CanAddExtension, which checks that the extensions list exists and has no item with the same
 * title, write a list item through AddExtenstionsEntry, and redirect to the extension view page
 * with the URL and name as query arguments. The upload path also copies each archive entry into a
 * per-extension folder, and deletes that folder if a later step fails. GetConfigurationStr
 * separately serializes a small Configuration object to JSON for the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security;
using System.Web;
using System.Web.Script.Serialization;
using Microsoft.SharePoint;
using ComponentAce.Compression.ZipForge;
using ComponentAce.Compression.Archiver;
using Microsoft.SharePoint.Utilities;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using System.Net;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class ManageExtensionsHelper
    {
        /// <summary>
        /// Populate the extension from the provided url.
        /// extensionUrl must be a JSON object string containing a "url" property and a "source" property
        /// </summary>
        /// <param name="extensionUrl"></param>
        public static void PopulateExtensionFromAddress(string extensionUrl)
        {
            // The argument arrives URL-encoded, and decoding yields JSON text with url and source
            // properties. A valid JSON value that is not an object, such as an array, makes info
            // null, and the method then returns without doing anything.
            string url = HttpUtility.UrlDecode(extensionUrl);
            var serializer = new JavaScriptSerializer();
            Dictionary<string, object> info = serializer.DeserializeObject(url) as Dictionary<string, object>;
            if (info != null)
            {
                string manifest = string.Empty;
                // A missing key gives an empty string and a non-string value gives null; neither
                // case is rejected here.
                string extUrl = info.ContainsKey("url") ? info["url"] as string : string.Empty;
                string extSource = info.ContainsKey("source") ? info["source"] as string : string.Empty;
                //extracting the manifest file from the client extension JSON object
                if (String.Equals(extSource, "sharepoint", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only the source value "sharepoint", in any letter case, reads the manifest
                    // from the site collection's root web; every other value, including an empty
                    // one, downloads it over HTTP.
                    manifest = DownloadManifestFromSharePoint(extUrl);
                }
                else
                {
                    manifest = DownloadManifestFromAddress(extUrl);
                }
                // Parsing throws for invalid JSON or for a manifest without a name.
                Extension extension = GetExtensionInformationFromManifest(manifest);
                if (extension != null)
                {
                    // The list entry points at the address the manifest was fetched from, not at
                    // the manifest file itself, and any URL inside the manifest is ignored.
                    extension.Url = extUrl;
                    // CanAddExtension either returns true or throws, so a duplicate name or a
                    // missing list surfaces as an exception rather than as a silent skip.
                    if (CanAddExtension(extension))
                    {
                        AddExtenstionsEntry(SPContext.Current.Web, extension);
                        // The redirect arguments carry the URL and name back to the view page
                        // together with an added flag. The page path is resolved relative to the
                        // layouts folder.
                        string redirectArgs =
                            string.Format("ExtensionUrl={0}&ExtensionName={1}&ExtensionAdded=true", HttpUtility.UrlPathEncode(extension.Url), HttpUtility.UrlPathEncode(extension.Name));
                        SPUtility.Redirect("ESRI.ArcGIS.Mapping.SharePoint/pages/ViewExtension.aspx", SPRedirectFlags.CheckUrl | SPRedirectFlags.RelativeToLayoutsPage, HttpContext.Current, redirectArgs);
                    }
                }
                else
                {
                    // Reached only when the manifest produced no extension; a null info above
                    // raises no exception at all.
                    throw new Exception(Strings.ExtensionManifestNotFound);
                }
            }
        }

        /// <summary>
        /// Uploads the extensions from an uploaded file in to sharepoint document library
        /// </summary>
        /// <param name="file"></param>
        public static void UploadExtensionsInDocumentLibrary(HttpPostedFile file)
        {
            // These locals are captured by the elevated delegate below, and extension must be set
            // before the redirect after the finally block reads it.
            Extension extension = null;
            string extensionFolder = null;
            string manifestContent = null;

            // Everything runs with elevated privileges, so a new SPSite and SPWeb are opened from
            // the current context's IDs; objects taken directly from SPContext would keep the
            // caller's rights.
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                SPSite elevatedSite = new SPSite(SPContext.Current.Site.ID);
                SPWeb web = elevatedSite.OpenWeb(SPContext.Current.Web.ID);
                ZipForge unzipper = new ZipForge();
                try
                {
                    unzipper.OpenArchive(file.InputStream, false);
                    // With Recurse off, the manifest lookup below only matches an entry at the
                    // archive root.
                    unzipper.Options.Recurse = false;
                    
                    try
                    {
                        // Any failure to extract the manifest, including its absence, is rethrown
                        // as the manifest-not-found message with the original as inner exception.
                        unzipper.ExtractToString("manifest.json.txt", out manifestContent);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(Strings.ExtensionManifestNotFound, ex);
                    }

                    // Recursion is switched back on so that the FindFirst/FindNext walk below also
                    // visits entries in subfolders.
                    unzipper.Options.Recurse = true;
                    
                    // get the extension information
                    extension = GetExtensionInformationFromManifest(manifestContent);
                    if (extension == null)
                    {
                        throw new Exception(Strings.ExtensionManifestNotFound);
                    }
                    // The name becomes a folder segment, so a name with a '.' or '..' segment is
                    // refused before any path is built; a name such as a/b still passes and
                    // produces nested folders.
                    if (!IsRelativePathWithinFolder(extension.Name))
                    {
                        throw new Exception(Strings.ExtensionInvalidManifestFile);
                    }
                    // Extension folder in Shared Document Library
                    extensionFolder = "Esri Maps Extension Packs" + "/" + extension.Name;
                    // The stored URL is the web URL, a slash and the library-relative folder, so
                    // spaces in the folder name stay unescaped.
                    extension.Url = web.Url + "/" + extensionFolder;

                    // The duplicate check in CanAddExtension reads the list through
                    // SPContext.Current.Web, not through the elevated web opened above, so it runs
                    // with the caller's rights.
                    if (CanAddExtension(extension))
                    {
                        // Any exception from here on, including the unzip wrapper and a failed
                        // list insert, deletes the extension folder before it is rethrown.
                        try
                        {
                            // check current Extension zip contents and add contents in document library
                            try
                            {
                                ArchiveItem item = new ArchiveItem();
                                // FindFirst with *.* starts the enumeration. A false result means
                                // an empty archive, which still leads to a list entry with no
                                // files.
                                if (unzipper.FindFirst("*.*", ref item))
                                {

                                    do // loop the contents of the zip file
                                    {
                                        // Both the stored folder and the full name of each entry
                                        // are checked, so that no '.' or '..' segment can place a
                                        // file outside the extension folder.
                                        if (!IsRelativePathWithinFolder(item.StoredPath) || !IsRelativePathWithinFolder(item.FullName))
                                        {
                                            throw new Exception(Strings.ExtensionPackageUnzipError);
                                        }
                                        //create the directory
                                        SharepointUtils.EnsureFoldersExist(web, extensionFolder + "/" + item.StoredPath);

                                        // Entries without a file name only get the folder created
                                        // above.
                                        if (!string.IsNullOrEmpty(item.FileName))
                                        {
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                unzipper.ExtractToStream(item.FullName, ms);
                                                // The stream is rewound after extraction so that
                                                // Files.Add reads the content from the start; the
                                                // true argument overwrites an existing file at that
                                                // path.
                                                ms.Position = 0;
                                                web.Files.Add(extensionFolder + "/" + item.FullName, ms, true);
                                            }
                                        }
                                    }
                                    while (unzipper.FindNext(ref item));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure in the walk, including the path check above, is
                                // reported as the unzip error with the original as inner
                                // exception.
                                throw new Exception(Strings.ExtensionPackageUnzipError, ex);
                            }
                            //5. Add entry in the Extension list of Document library
                            AddExtenstionsEntry(web, extension);
                        }
                        catch (Exception ex)
                        {
                            // remove created extension folder
                            SPFolder folder = web.GetFolder(extensionFolder);
                            // Only an existing folder is deleted, so a failure before any folder
                            // was created simply rethrows.
                            if (folder.Exists)
                            {
                                folder.Delete();
                            }
                            throw ex;
                        }
                    }
                }
                finally
                {
                    // The archive, the elevated web and the elevated site are released on every
                    // path, including exceptions thrown before the redirect.
                    unzipper.CloseArchive();
                    web.Dispose();
                    elevatedSite.Dispose();
                }
                
                // Runs after cleanup and only when no exception escaped; because CanAddExtension
                // returns true or throws, reaching here means the entry was added.
                string redirectArgs =
                    string.Format("ExtensionUrl={0}&ExtensionName={1}&ExtensionAdded=true", HttpUtility.UrlPathEncode(extension.Url), HttpUtility.UrlPathEncode(extension.Name));
                SPUtility.Redirect("ESRI.ArcGIS.Mapping.SharePoint/pages/ViewExtension.aspx", SPRedirectFlags.CheckUrl | SPRedirectFlags.RelativeToLayoutsPage, HttpContext.Current, redirectArgs);
            }
            );
        }

        /// <summary>
        /// Prepare a string from the configuration file.
        /// </summary>
        public static string GetConfigurationStr()
        {
            // The result is a JSON object with IsFoundation and HivePrefix properties, whose
            // values SharepointUtils gives at call time.
            Configuration cfg = new Configuration();
            cfg.IsFoundation = SharepointUtils.IsSharePointFoundation();
            cfg.HivePrefix = SharepointUtils.GetHivePrefix();

            var serializer = new JavaScriptSerializer();

            return serializer.Serialize(cfg);
        }

        /// <summary>
        /// Returns the manifest uri from the application extension uri
        /// </summary>
        /// <param name="url"></param>
        private static string GetManifestUrlFromExtensionUrl(string url)
        {
            // The tick count appended as r makes each request URL distinct, so a cached copy of
            // the manifest is not returned.
            return url + "/manifest.json.txt?r=" + DateTime.Now.Ticks;
        }

        private static string DownloadManifestFromAddress(string url)
        {
            // Any download failure, such as an HTTP error or a bad address, is replaced by the
            // manifest-not-found message, and the original exception is not kept.
            WebClient webClient = new WebClient();
            try
            {
                return webClient.DownloadString(GetManifestUrlFromExtensionUrl(url));
            }
            catch
            {
                throw new Exception(Strings.ExtensionManifestNotFound);
            }
        }

        private static string DownloadManifestFromSharePoint(string url)
        {
            // The path is resolved against the root web of the current site collection rather than
            // against the current web.
            string extensionUrl = url + "/manifest.json.txt";
            SPFile file = SPContext.Current.Site.RootWeb.GetFile(extensionUrl);
            if (file.Exists)
            {
                // The file is decoded as text with StreamReader's default UTF-8 encoding, which
                // also honors a byte order mark.
                using (Stream s = file.OpenBinaryStream())
                {
                    using (StreamReader sr = new StreamReader(s))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            // A missing file throws instead of yielding an empty manifest.
            throw new Exception(Strings.ExtensionManifestNotFound);
        }

        /// <summary>
        /// Returns a new Extension or throws. Invalid or non-object JSON throws the invalid-format
        /// message, and a missing name key throws the name-not-set message. A name value that is
        /// not a string becomes null, and the description and thumbnailUrl keys are optional.
        /// </summary>
        private static Extension GetExtensionInformationFromManifest(string manifestFile)
        {
            Extension extension = null;
            Dictionary<string, object> json = null;
            try
            {
                var serializer = new JavaScriptSerializer();
                json = serializer.DeserializeObject(manifestFile) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                throw new Exception(Strings.ExtensionManifestInvalidJsonFormat, ex);
            }

            if (json != null)
            {
                extension = new Extension();

                if (json.ContainsKey("name"))
                {
                    extension.Name = json["name"] as string;
                }
                else
                {
                    throw new Exception(Strings.ExtensionManifestNameNotSet);
                }

                if (json.ContainsKey("description"))
                {
                    extension.Description = json["description"] as string;
                }

                if (json.ContainsKey("thumbnailUrl"))
                {
                    extension.ThumbnailUrl = json["thumbnailUrl"] as string;
                }
            }
            else
            {
                throw new Exception(Strings.ExtensionManifestInvalidJsonFormat);
            }

            return extension;
        }

        /// <summary>
        /// Returns true or throws. An empty URL or name is rejected as an invalid manifest, a
        /// missing list as list-missing, and a name already present as a title as already-existing.
        /// </summary>
        private static bool CanAddExtension(Extension extension)
        {
            if (extension == null || string.IsNullOrEmpty(extension.Url) || string.IsNullOrEmpty(extension.Name))
            {
                throw new Exception(Strings.ExtensionInvalidManifestFile);
            }

            // TryGetList returns null instead of throwing when no list has this title.
            SPList exList = SPContext.Current.Web.Lists.TryGetList("Esri Maps Extensions");
            if (exList == null)
            {
                throw new Exception(Strings.ExtensionListMissing);
            }
            if (ContainsExtenstionEntry(exList, extension.Name))
            {
                throw new Exception(Strings.ExtensionAlreadyExisting);
            }
            return true;
        }

        /// <summary>
        /// The title and description are HTML-encoded before storage, which matches the encoded
        /// value that ContainsExtenstionEntry searches for; a name such as A&amp;B is stored and
        /// found as A&amp;amp;B.
        /// </summary>
        private static void AddExtenstionsEntry(SPWeb web, Extension extension)
        {
            SPList exList = web.Lists.TryGetList("Esri Maps Extensions");
            if (exList == null)
            {
                throw new Exception(Strings.ExtensionListMissing);
            }

            // creste a entry in the document library
            SPListItem item = exList.Items.Add();
            item[ListConstants.Title] = SPEncode.HtmlEncode(extension.Name);
            item[ListConstants.Description] = SPEncode.HtmlEncode(extension.Description);
            // The thumbnail URL is stored as given, while the URL column takes an SPFieldUrlValue
            // with only its Url set.
            item[ListConstants.ThumbnailUrl] = extension.ThumbnailUrl;

            SPFieldUrlValue fieldValueUrl = new SPFieldUrlValue();
            fieldValueUrl.Url = extension.Url;
            item[ListConstants.URL] = fieldValueUrl;
            // Update commits the new item; nothing is saved before this call.
            item.Update();
        }

        /// <summary>
        /// Splits on both kinds of slash and rejects any segment that equals '.' or '..' after
        /// trimming spaces. For example, img/../x and a\ .. \b fail, while a/b, an empty string and
        /// null pass.
        /// </summary>
        private static bool IsRelativePathWithinFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }
            foreach (string segment in path.Split('/', '\\'))
            {
                string part = segment.Trim();
                if (part == "." || part == "..")
                {
                    return false;
                }
            }
            return true;
        }

        private static bool ContainsExtenstionEntry(SPList list, string extensionName)
        {
            SPQuery query = new SPQuery();
            // A CAML Eq query on the title column. The name is HTML-encoded to match stored
            // titles, then XML-escaped so that characters such as < or & cannot break the query
            // text.
            query.Query = string.Format("<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>", ListConstants.Title, SecurityElement.Escape(SPEncode.HtmlEncode(extensionName)));
            query.RowLimit = 1;
            query.ViewFields = "";
            SPListItemCollection items = list.GetItems(query);

            // RowLimit 1 caps the result at one item, which is enough to test whether the name
            // exists.
            return (items.Count > 0);
        }
    }

    /// <summary>
    /// A small class that contains all essential extension properties shared to sharepoint
    /// </summary>
    public class Extension
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the thumbnail URL.
        /// </summary>
        /// <value>The thumbnail URL.</value>
        public string ThumbnailUrl { get; set; }
    }

    /// <summary>
    /// The essential parts of the configuration file that shared with the client
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is foundation.
        /// </summary>
        /// <value><c>true</c> if this instance is foundation; otherwise, <c>false</c>.</value>
        public bool IsFoundation { get; set; }
        /// <summary>
        /// Gets or sets the hive prefix.
        /// </summary>
        /// <value>The hive prefix.</value>
        public string HivePrefix { get; set; }
    }
}
