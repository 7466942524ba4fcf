/*
 * Sets up the hidden print templates library and finds it again.
 * AddFrameworkFilesSharedDocumentsLibrary creates the library if needed, hides it and returns its
 * ID. AddDefaultPrintingFiles takes that ID and copies the embedded template images, layouts and
 * layout list into the library's root folder. GetLibraryUrl returns the library's absolute URL for
 * the current site.
 */
using System;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class PrintingDocumentsListHelper
    {

        /// <summary>
        /// The library is created only when it is missing, so repeated calls return the same list's
        /// ID.
        /// </summary>
        public static Guid AddFrameworkFilesSharedDocumentsLibrary(SPWeb web)
        {
            if (!web.ListExists("Esri Maps Printing Files"))
            {
                web.Lists.Add("Esri Maps Printing Files", Strings.PrintingFilesLibraryDescription, SPListTemplateType.DocumentLibrary);
            }

            //hidden it
            SPList list = web.Lists["Esri Maps Printing Files"];
            if (!list.Hidden)
            {
                list.Hidden = true;
                list.Update();
            }

            return list.ID;
        }

        /// <summary>
        /// Files are added in the listed order, and any exception ends the sequence, so later files
        /// are skipped. The error is logged with the library's message and is not rethrown.
        /// </summary>
        public static void AddDefaultPrintingFiles(SPWeb web, Guid docLibraryId)
        {
            try
            {
                //get the library
                var spList = web.Lists[docLibraryId];
                SPDocumentLibrary spLibrary = spList as SPDocumentLibrary;
                if (spLibrary == null)
                {
                    return;
                }
                // GetFolder resolves the title as a web-relative URL, so the root folder is found
                // only when its URL equals the title.
                var spFolder = web.GetFolder(spLibrary.Title);
                if (spFolder == null)
                {
                    return;
                }

                SPUser currentUser = null;
                if (web != null)
                {
                    currentUser = (SPUser) web.CurrentUser;
                }
                if (currentUser != null)
                {
                    string loginName = currentUser.LoginName;
                }

                //add a default printing template with custom values and title
                ListHelperUtility.AddBinaryFileToFolder(spFolder, currentUser, "Basic.png");
                // Each template image is paired with a XAML layout of the same base name, and
                // PrintLayoutList.xml is added alongside them.
                ListHelperUtility.AddTextFileToFolder(spFolder, currentUser, "Basic.xaml");
                ListHelperUtility.AddTextFileToFolder(spFolder, currentUser, "PrintLayoutList.xml");
                ListHelperUtility.AddBinaryFileToFolder(spFolder, currentUser, "WithMapElements.png");
                ListHelperUtility.AddTextFileToFolder(spFolder, currentUser, "WithMapElements.xaml");
            }
            catch (Exception ex)
            {
                Logger.LogError(new Exception(String.Format("{0} {1}", Strings.AddPrintFileFailMessage, ex.Message)));
                return;
            }
        }

        /// <summary>
        /// Looks up the folder by its fixed name in the current request's site and returns empty
        /// when it is absent.
        /// </summary>
        public static string GetLibraryUrl()
        {
            SPSite site = SPContext.Current.Site;
            if (site == null)
            {
                return String.Empty;
            }

            SPWeb web = site.GetSPWebNoDisposeRequired();
            var spFolder = web.GetFolder("Esri Maps Printing Files");
            if (spFolder != null && spFolder.Exists)
            {
                Uri uri = new Uri(site.Url + "/" + spFolder.Url);
                return uri.AbsoluteUri;
            }

            return string.Empty; // return empty if folder doesn't exist
        }
    }
}
