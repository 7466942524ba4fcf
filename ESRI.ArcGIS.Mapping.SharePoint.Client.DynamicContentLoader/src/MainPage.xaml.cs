/*
 * Hosts a navigation frame that loads configuration pages by relative path and logs navigation
 * failures instead of throwing them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }
        private void ContentFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Marking the failure handled stops it from propagating, so it is only logged.
            e.Handled = true;
            Mapping.Controls.Logger.Instance.LogError(e.Exception);
        }
        /// <summary>
        /// Navigates the content frame to a specified url.
        /// </summary>
        public void Navigate(string Url)
        {
            // A leading slash makes the path root-relative, so "Slider.xaml" becomes
            // "/Slider.xaml".
            this.ContentFrame.Navigate(new Uri("/" + Url, UriKind.Relative));
        }
    }
}
