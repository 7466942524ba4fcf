/*
 * Shared file and list operations used when hidden libraries are provisioned. One method resolves
 * a file in a folder of the current site to an absolute URL. Others copy embedded text or binary
 * resources into a folder, replace a file while keeping a timestamped backup when its content has
 * changed, and rename a list together with its root folder. Each method acts directly on the
 * SharePoint objects passed in or on the current request's site, so the calls themselves commit
 * the changes.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using System.IO;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// This is a helper class to help deal with library in framework files shared documents library
    /// </summary>
    public static class ListHelperUtility
    {
        public static string GetFilePath(string filename, string foldername)
        {
            // The lookup resolves against the current request's site, so this works only inside a
            // request.
            SPSite site = SPContext.Current.Site;
            if (site == null)
            {
                return String.Empty;
            }

            SPWeb web = site.GetSPWebNoDisposeRequired();
            var spFolder = web.GetFolder(foldername);
            if (spFolder != null && spFolder.Exists)
            {
                var spFile = web.GetFile(spFolder.ServerRelativeUrl + "/" + filename);
                if (spFile != null && spFile.Exists)
                {
                    // The site URL is joined to the file's web-relative URL. For example, a site
                    // ending in /sites/a and the file Lib/x.xaml give .../sites/a/Lib/x.xaml.
                    Uri uri = new Uri(site.Url + "/" + spFile.Url);
                    return uri.AbsoluteUri;
                }
            }

            return string.Empty; // return empty if file doesn't exist
        }

        /// <summary>
        /// The embedded resource name is also used as the file name in the folder. Text is stored
        /// as UTF-8, and both the created and modified times are set to the current UTC time.
        /// </summary>
        public static void AddTextFileToFolder(SPFolder folder, SPUser currentUser, string EmbeddedFilename)
        {
            // get transform content
            string content = EmbeddedFileHelper.GetEmbeddedFileContent(EmbeddedFilename);

            // A missing or empty resource adds nothing, so the folder simply lacks that file.
            if (!string.IsNullOrEmpty(content))
            {
                folder.Files.Add(EmbeddedFilename, Encoding.UTF8.GetBytes(content),
                                             currentUser, currentUser, DateTime.Now.ToUniversalTime(),
                                             DateTime.Now.ToUniversalTime());
            }
        }

        public static void AddBinaryFileToFolder(SPFolder folder, SPUser currentUser, string EmbeddedFilename)
        {
            //Get Embedded file as stream
            Stream stream = EmbeddedFileHelper.GetEmbeddedFileStream(EmbeddedFilename);

            // A null stream adds nothing, which leaves the folder without that file.
            if (stream != null)
            {
                folder.Files.Add(EmbeddedFilename, stream, currentUser, currentUser, DateTime.Now.ToUniversalTime(),
                                             DateTime.Now.ToUniversalTime());
            }
        }

        /// <summary>
        /// The new content is compared byte for byte with any existing file. An identical file is
        /// left untouched, a differing one is moved to a backup name and then replaced, and a
        /// missing one is simply added.
        /// </summary>
        public static void AddFileToFolderAndBackUpExsiting(SPFolder folder, SPUser currentUser, string fileName, string defaultContent)
        {
            byte[] defaultContentInBytes = Encoding.UTF8.GetBytes(defaultContent);

            SPFile file = folder.ParentWeb.GetFile(folder.ServerRelativeUrl + "/" + fileName);
            if (file != null && file.Exists) // back up the existing file and add the new file only if the content differs from the existing one
            {
                byte[] existingContent = file.OpenBinary();
                if (existingContent != null && defaultContentInBytes != null && !existingContent.SequenceEqual(defaultContentInBytes))
                {
                    // The backup name keeps the extension. For example, Basic.xaml becomes
                    // Basic_backup_dd_MMM_HHh_mmm.xaml, filled with the local day, month
                    // abbreviation, hour and minute.
                    file.MoveTo(string.Format("{0}/{1}{2}_{3}_{4}h_{5}m{6}", folder.ServerRelativeUrl, Path.GetFileNameWithoutExtension(fileName), "_backup", DateTime.Now.ToString("dd_MMM"), DateTime.Now.ToString("HH"), DateTime.Now.ToString("mm"), Path.GetExtension(fileName)));
                    folder.Files.Add(fileName, defaultContentInBytes, currentUser, currentUser,
                                             DateTime.Now.ToUniversalTime(), DateTime.Now.ToUniversalTime());
                }
            }
            else
            {
                folder.Files.Add(fileName, defaultContentInBytes, currentUser, currentUser,
                                             DateTime.Now.ToUniversalTime(), DateTime.Now.ToUniversalTime());
            }
        }

        /// <summary>
        /// Rename a list.
        /// </summary>
        /// <param name="web"></param>
        /// <param name="oldLsitName">previous name of list</param>
        /// <param name="newListName">name of the list to be renamed to</param>
        public static void RenameList(this SPWeb web, string oldLsitName, string newListName)
        {
            // If the target name is already taken, the rename counts as done, and any list still
            // under the old name is deleted so that only one of the two remains.
            if (web.ListExists(newListName))
            {
                //safeguard the case when somehow there are two lists with old name and new name both existing
                if (web.ListExists(oldLsitName))
                {
                    web.Lists[oldLsitName].Delete();
                }

                return;
            }

            if (web.ListExists(oldLsitName))
            {
                SPList printList = web.Lists[oldLsitName];
                printList.Title = newListName;
                printList.Update();
                // Setting the title does not change the URL, so the root folder is moved to its
                // URL with the old name replaced by the new one. Replace changes every occurrence
                // of the old name in that URL.
                printList.RootFolder.MoveTo(printList.RootFolder.Url.Replace(oldLsitName, newListName));
                printList.RootFolder.Update();
            }
        }
    }
}
