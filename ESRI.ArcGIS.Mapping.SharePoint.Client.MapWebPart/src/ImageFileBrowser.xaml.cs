/*
 * Lets the user choose the icon of a ribbon control: lists the document libraries of the current
 * site, then the image files in the chosen library's root folder (read through the SharePoint
 * client object model). Picking a file fills in its server-relative URL; the URL may also be
 * typed. OK raises UrlChosen with the URL, Cancel raises CancelClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;
using Microsoft.SharePoint.Client;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class ImageFileBrowser : UserControl
    {
        /// <summary>
        /// Each file name is matched case-insensitively against the end of the name. For example
        /// "Logo.PNG" passes, but "logo.png.txt" and "logo" do not.
        /// </summary>
        private static readonly string[] imageExtensions = new string[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

        /// <summary>
        /// Created once, on the first load that has a SiteUrl, and then reused by the file queries
        /// in cbxLibraries_SelectionChanged. It stays null while SiteUrl is empty.
        /// </summary>
        private ClientContext context;

        public ImageFileBrowser()
        {
            InitializeComponent();
        }

        public string WebApplicationUrl { get; set; }

        public string RootSiteUrl { get; set; }

        public string SiteUrl { get; set; }

        public event EventHandler<UrlChosenEventArgs> UrlChosen;

        public event EventHandler CancelClicked;

        private void ImageFileBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // The query chain runs only once. A later Loaded event, for example after the control
            // is re-added to the visual tree, returns here, and so does a load with no SiteUrl.
            if (context != null || string.IsNullOrEmpty(SiteUrl))
            {
                return;
            }
            context = new ClientContext(SiteUrl);
            ListCollection lists = context.Web.Lists;
            context.Load(lists);
            // This makes two round trips. The first fetches the site's lists so they can be
            // filtered to document libraries. The second loads each library's RootFolder, which
            // cbxLibraries_SelectionChanged needs to reach its Files. The callbacks are marshalled
            // through Dispatcher.BeginInvoke before any control is touched. A failure in either
            // query shows the "no libraries" state.
            context.ExecuteQueryAsync(
                (o, args) =>
                {
                    List<List> libraries = lists.Where(l => l.BaseType == BaseType.DocumentLibrary).ToList();
                    foreach (List library in libraries)
                    {
                        context.Load(library.RootFolder);
                    }
                    context.ExecuteQueryAsync(
                        (o2, args2) => Dispatcher.BeginInvoke((Action)(() => showLibraries(libraries))),
                        (o2, args2) => Dispatcher.BeginInvoke((Action)(() => showLibraries(null))));
                },
                (o, args) => Dispatcher.BeginInvoke((Action)(() => showLibraries(null))));
        }

        private void showLibraries(List<List> libraries)
        {
            // Null means one of the queries failed. Both null and empty put a single message
            // string in the box and disable it, so no library can be selected.
            if (libraries == null || libraries.Count == 0)
            {
                cbxLibraries.ItemsSource = new string[] { Strings.NoDocumentLibrariesFound };
                cbxLibraries.IsEnabled = false;
                return;
            }
            // Only the Title is displayed. The items are still the client-object List instances,
            // which the selection handler casts back to List.
            cbxLibraries.DisplayMemberPath = "Title";
            cbxLibraries.ItemsSource = libraries;
        }

        private void cbxLibraries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List library = cbxLibraries.SelectedItem as List;
            // The list is cleared before the query, so a slow or failed query leaves it empty
            // rather than showing the previous library's files.
            lstFiles.ItemsSource = null;
            if (library == null)
            {
                return;
            }

            FileCollection files = library.RootFolder.Files;
            context.Load(files);
            // The failure callback does nothing, so a failed file query leaves the file list
            // empty.
            context.ExecuteQueryAsync(
                (o, args) =>
                {
                    // Only files directly in the root folder are returned, as server-relative
                    // URLs. For example, root files "a.gif", "notes.docx" and "b.JPEG" give two
                    // URLs, those of a.gif and b.JPEG.
                    List<string> urls = files
                        .Where(f => imageExtensions.Any(x => f.Name.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                        .Select(f => f.ServerRelativeUrl).ToList();
                    Dispatcher.BeginInvoke((Action)(() => lstFiles.ItemsSource = urls));
                },
                (o, args) => { });
        }

        private void lstFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string url = lstFiles.SelectedItem as string;
            // The selection is null when the list is cleared, which leaves any typed URL in place.
            if (url != null)
            {
                txtUrl.Text = url;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (UrlChosen != null)
            {
                // The text box content is sent exactly as it is, whether it was picked from the
                // list or typed, and it may be empty.
                UrlChosen(this, new UrlChosenEventArgs { Url = txtUrl.Text });
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClicked != null)
            {
                CancelClicked(this, EventArgs.Empty);
            }
        }
    }
}
