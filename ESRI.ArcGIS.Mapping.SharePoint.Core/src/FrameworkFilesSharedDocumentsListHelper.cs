/*
 * Builds the URL of a named support file, and the install mode decides where it comes from. In a
 * sandboxed install the file is looked up in the site's framework files document library, and an
 * absolute URL is returned only if the file exists there. In a full install a layouts path is
 * built without checking that the file exists. When no site, library or file is found, callers get
 * an empty string.
 */
using ESRI.ArcGIS.Mapping.Core;
using Microsoft.SharePoint;
using System;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// This is a helper class to help deal with something in framework files shared documents library
    /// </summary>
    public static class FrameworkFilesSharedDocumentsListHelper
    {
        public static string GetFilePath(string filename, SPSite site = null)
        {
            string filePath = String.Empty;
            if (SPCoreUtility.IsSandbox())
            {
                // The current request's site is used only when the caller passed none, so a call
                // outside a request with no site argument returns empty.
                if (site == null && SPContext.Current != null)
                {
                    site = SPContext.Current.Site;
                }
                if (site == null)
                {
                    return filePath;
                }
                SPWeb web = site.GetSPWebNoDisposeRequired();
                //get the library
                var spList = web.Lists.TryGetList("ArcGIS Framework Files");
                SPDocumentLibrary spLibrary = spList as SPDocumentLibrary;
                if (spLibrary == null)
                {
                    return filePath;
                }
                // GetFolder treats the library title as a web-relative URL, so this finds the root
                // folder only when its URL equals the title.
                var spFolder = web.GetFolder(spLibrary.Title);
                if (spFolder != null && spFolder.Exists)
                {
                    var spFile = web.GetFile(spFolder.ServerRelativeUrl + "/" + filename);
                    if (spFile != null && spFile.Exists)
                    {
                        var uri = new Uri(site.Url + "/" + spFile.Url);
                        filePath = uri.AbsoluteUri;
                    }
                }
            }
            else
            {
                // The path is relative to the site. For example, the filename Lib/a.png gives
                // /_layouts/ plus the hive prefix plus ESRI.ArcGIS.Mapping.SharePoint/Lib/a.png.
                filePath = "/_layouts/" + SharepointUtils.GetHivePrefix() + "ESRI.ArcGIS.Mapping.SharePoint/" + filename;
            }
            return filePath;
        }
    }
}
