using System;
using System.Threading;
using System.Windows;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Core.SatelliteResources;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.Controls;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Filled in at startup from the launch settings and read again when the control is built,
        /// so every later step relies on Application_Startup having run first.
        /// </summary>
        StartupArgumentParser parser;
        LocationOnMapControl mainPage;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
            InitializeComponent();
        }


        /// <summary>
        /// Startup may finish asynchronously: when a translated resource package must be
        /// downloaded, the control is only created after the download completes.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            parser = new StartupArgumentParser();
            this.parser.Parse(e.InitParams);

            // Set the page's language based on what is passed in on the InitParams
            if (this.parser.Culture != null)
            {
                // Both cultures are set before any resource is looked up, so formatting and
                // translated text follow the same language.
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = this.parser.Culture;

                string shortLanguage = this.parser.Culture.Name; // parser.Culture is always the exact culture like en-US, es-ES etc
                Xap resourcesXap = new Xap();
                if (!(resourcesXap.IsSupportedLanguage(shortLanguage)))
                {
                    // if the local specific language is not available try with just the 2 letter language name
                    shortLanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    // Falling back to the two-letter language name lets a culture such as es-MX
                    // use the es resources; if neither exists, startup goes on with the built-in
                    // text.
                    if (!(resourcesXap.IsSupportedLanguage(shortLanguage)))
                    {
                        // don't attempt to load the resource file if resources for this language are not available
                        StartupAfterGettingResources(sender, e);
                        return;
                    }
                }

                // construct the url to the corresponding satellite assembly
                string localizedResourcesXapName = string.Format("/xap/{0}/", shortLanguage);
                // The package path is lower-cased, so a folder named with mixed case is still
                // matched by "/xap/". For example "/_layouts/XAP/Map.xap" becomes
                // "/_layouts/xap/es/map.resources.xap" for language es.
                string localizedResourcesXapFileUri = Application.Current.Host.Source.AbsolutePath.ToLower().Replace("/xap/", localizedResourcesXapName);
                // Replace the .xap extension by .resources.xap
                localizedResourcesXapFileUri = localizedResourcesXapFileUri.Replace(".xap", ".resources.xap");
                // Strip off the possible extension after the .xap page if there is any
                if(localizedResourcesXapFileUri.Contains("?"))
                    localizedResourcesXapFileUri = localizedResourcesXapFileUri.Substring(0, localizedResourcesXapFileUri.IndexOf("?",StringComparison.Ordinal));

                // download the satellite assembly
                resourcesXap.Load(localizedResourcesXapFileUri, delegate(object param0, EventArgs param1)
                {
                    // Runs when the load reports back, so a failed download still shows the
                    // control with the default text.
                    StartupAfterGettingResources(sender, e);
                });
            }
            else
            {
                StartupAfterGettingResources(sender, e);
            }            
        }

        /// <summary>
        /// The web client factory and the SharePoint URLs are set before the control is created,
        /// because the control is built against them.
        /// </summary>
        private void StartupAfterGettingResources(object sender, StartupEventArgs e)
        {
            WebClientFactory.Initialize();
            SharepointUtils.SetCurrentWebAppUrl(this.parser.WebApplicationUrl);
            SharepointUtils.SetCurrentSiteUrl(this.parser.SiteUrl);

            ImageUrlResolver.RegisterImageUrlResolver(new SharePointImageUrlResolver());
            this.RootVisual = mainPage = new LocationOnMapControl(this.parser);

            // Applied after RootVisual is assigned so that right-to-left layout covers the whole
            // visual tree.
            Utility.SetRTL((FrameworkElement)mainPage);
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            Logger.Instance.LogError(e.ExceptionObject);
            // Marking the error handled keeps the plugin running after it has been logged.
            e.Handled = true;
            // The message is shown on a later dispatcher pass instead of inside the exception
            // handler itself.
            Deployment.Current.Dispatcher.BeginInvoke(delegate() {
                this.ReportErrorToUser(e);
            });
        }

        private void ReportErrorToUser(ApplicationUnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject != null)
            {
                MessageBoxDialog.Show("Unhandled Error " + e.ExceptionObject.Message + System.Environment.NewLine + e.ExceptionObject.StackTrace, null, true);
            }
            else
            {
                MessageBoxDialog.Show("Unknown error", null, true);
            }
        }
    }
}
