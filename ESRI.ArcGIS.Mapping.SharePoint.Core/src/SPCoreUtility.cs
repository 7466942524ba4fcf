/*
 * Reaches SharePoint objects without creating new ones the caller must dispose: the site's RootWeb
 * and a feature's parent site. It also reads a text file from the framework's Activation folder,
 * and IsSandbox gives a fixed answer.
 */
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    ///     Class that provides general-purpose (non SP object model version specific) methods that are used by the Framework 
    /// </summary>
    public static class SPCoreUtility
    {
        /// <summary>
        ///     Determine if we are running in the Sandbox
        /// </summary>
        /// <returns>true if running in the Sandbox</returns>
        public static bool IsSandbox()
        {
             // Hard-coded false, so callers never take a sandbox branch.
             return false;
        }

        /// <summary>
        /// Prefixes the name with "Activation/" before FrameworkFilesSharedDocumentsListHelper
        /// resolves the path, so "x.xml" is looked up as "Activation/x.xml". The file is fetched
        /// from the root web, read whole, and decoded by StreamReader, which defaults to UTF-8 and
        /// honors a byte order mark. It returns null when the file is absent.
        /// </summary>
        public static string GetFrameworkActivationFileContentAsString(SPSite site, string filename)
        {
            SPWeb web = GetSPWebNoDisposeRequired(site);
            string path = FrameworkFilesSharedDocumentsListHelper.GetFilePath("Activation/" + filename, site);
            SPFile file = web.GetFile(path);
            if (file != null && file.Exists)
            {
                byte[] fileContent = file.OpenBinary();
                Stream stream = new MemoryStream(fileContent);
                StreamReader reader = new StreamReader(stream);
                string content = reader.ReadToEnd();
                return content;
            }
            return null;
        }

        /// <summary>
        /// What SPWebService.WebApplications states about the SPSite Dispose, does not apply to SPWebApplication.Sites
        /// The dispose pattern with SPSite.GetSubWebNoDispose and SPSite.OpenWeb->ImpersonationContext.RevertContext
        /// does not work anymore in SP2013.
        /// SPSite of WebApplication.Sites is dispoable
        /// WebApplication.Sites situation is different from SPSite.GetSubWebNoDispose                        
        /// 
        /// In general:
        /// Site - no need to dispose if pulled from another object, e.g. SPContext or Feature
        /// Web - no need to dispose if pulled from an SPSite object it's always the RootWeb
        /// In WebApplication scenario, where we create the SPSite instance (with a Guid URL) we need to dispose
        /// In all cases we still need to dispose the Site object so the RootWeb can be disposed by garbage collection
        /// </summary>
        public static SPWeb GetSPWebNoDisposeRequired(this SPSite site)
        {
            // A null site yields a null web, which callers must check before use.
            if (site == null)
            {
                return null;
            }
            // RootWeb is updated everytime site gets updated 
            return site.RootWeb;
        }

        /// <summary>
        /// We can't dipose the Site of Feature.Parent of an activated feature so we need separate method
        /// </summary>
        public static SPSite GetSPSiteNoDisposeRequired(this SPFeature feature)
        {
            if (feature == null)
            {
                return null;
            }
            // Also null when the parent is not an SPSite, for example a web-scoped feature whose
            // Parent is an SPWeb.
            return feature.Parent as SPSite;
        }
    }
}
