/*
 * Entry point of the ribbon flyout pages. The map web part's script starts the plug-in with the
 * page to show in the init parameters (PageUrl, such as "Slider.xaml") and the site's culture
 * (Culture). When a culture is given, its satellite resources are loaded first, as in the other
 * client apps; then MainPage becomes the root visual and navigates to the page.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Windows;
    using ESRI.ArcGIS.Mapping.Core.SatelliteResources;

    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            this.InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string culture;
            if (e.InitParams.TryGetValue("Culture", out culture) && !string.IsNullOrEmpty(culture))
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                Xap resourcesXap = new Xap();
                // Falls back from the full culture name to its two-letter language; when neither
                // has resources, the page starts with the default text.
                if (!resourcesXap.IsSupportedLanguage(culture))
                {
                    culture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    if (!resourcesXap.IsSupportedLanguage(culture))
                    {
                        this.StartupAfterGettingResources(e);
                        return;
                    }
                }

                // "/xap/loader.xap" with "fr" becomes "/xap/fr/loader.resources.xap", without any
                // query string.
                string resourcesUri = Application.Current.Host.Source.AbsolutePath.ToLower().Replace("/xap/", string.Format("/xap/{0}/", culture));
                resourcesUri = resourcesUri.Replace(".xap", ".resources.xap");
                if (resourcesUri.Contains("?"))
                {
                    resourcesUri = resourcesUri.Substring(0, resourcesUri.IndexOf("?", StringComparison.Ordinal));
                }

                resourcesXap.Load(resourcesUri, (s, e2) => this.StartupAfterGettingResources(e));
            }
            else
            {
                this.StartupAfterGettingResources(e);
            }
        }

        private void StartupAfterGettingResources(StartupEventArgs e)
        {
            MainPage mainPage = new MainPage();
            this.RootVisual = mainPage;
            string pageUrl;
            if (e.InitParams.TryGetValue("PageUrl", out pageUrl) && !string.IsNullOrEmpty(pageUrl))
            {
                mainPage.Navigate(pageUrl);
            }
        }
    }
}
