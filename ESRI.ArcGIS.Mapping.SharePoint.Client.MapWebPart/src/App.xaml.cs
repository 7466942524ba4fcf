/*
 * Starts the plug-in. Application_Startup parses the startup arguments, migrates the map
 * configuration and add-ins, records the web application and site URLs, and applies the parsed
 * culture. When that culture's language is supported, a satellite resources package is loaded
 * first, and StartupAfterGettingResources runs in its callback; otherwise it runs at once. The
 * continuation localizes base map names, sets up web clients and the image URL resolver, then
 * shows a MainPage that shares the parser. Unhandled exceptions are logged and marked handled, and
 * they are shown to the user only in edit mode.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Threading;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Core.SatelliteResources;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Client.Application.Layout;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;
using Logger = ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Logger;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    [ScriptableType]
    public partial class App : Application
    {
        /// <summary>
        /// Set in Application_Startup and read later by the startup continuation and the exception
        /// handler; it stays null until startup runs.
        /// </summary>
        private StartupArgumentParser parser;
        private ErrorDisplay errorDisplay;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
            this.InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            parser = new StartupArgumentParser();
            parser.Parse(e.InitParams);
            parser.PersonalizedMapConfiguration = Migration.MigrateMapConfiguration(parser.PersonalizedMapConfiguration);
            Migration.MigrateAddIns(parser.ExtensionCommands);
            SharepointUtils.SetCurrentWebAppUrl(parser.WebApplicationUrl);
            SharepointUtils.SetCurrentSiteUrl(parser.SiteUrl);
            e.InitParams.Add("MS.SP.url", System.Windows.Browser.HttpUtility.UrlEncode(parser.SiteUrl));
            if (parser.Culture != null)
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = parser.Culture;
                string languageCode = parser.Culture.Name;
                var xap = new Xap();
                // Falls back from the full culture name to its two-letter language, e.g. fr-CA
                // then fr; if neither is supported, startup continues without loading resources.
                if (!xap.IsSupportedLanguage(languageCode))
                {
                    languageCode = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    if (!xap.IsSupportedLanguage(languageCode))
                    {
                        StartupAfterGettingResources(sender, e);
                        return;
                    }
                }
                string relativePathAndQueryToResources = string.Format("/xap/{0}/", languageCode);
                // Derives the resources package URL from the current package path. With language
                // fr, /site/xap/app.xap becomes /site/xap/fr/app.resources.xap; the path is
                // lower-cased first, and any query part is cut off.
                string currentXapUrl = System.Windows.Application.Current.Host.Source.AbsolutePath.ToLower().Replace("/xap/", relativePathAndQueryToResources);
                currentXapUrl = currentXapUrl.Replace(".xap", ".resources.xap");
                if (currentXapUrl.Contains("?"))
                {
                    currentXapUrl = currentXapUrl.Substring(0, currentXapUrl.IndexOf("?", System.StringComparison.Ordinal));
                }
                // The load is asynchronous, so the page is created in the callback and
                // Application_Startup returns before it exists.
                xap.Load(currentXapUrl, (sendingObject, ev) =>
                {
                    StartupAfterGettingResources(sender, e);
                });
            }
            else
            {
                StartupAfterGettingResources(sender, e);
            }
            // This runs right after startup is begun, which on the resources path is before the
            // package has loaded and before the root visual is set.
            RTLHelper rtlHelper = System.Windows.Application.Current.Resources["RTLHelper"] as RTLHelper;
            if (rtlHelper != null)
            {
                rtlHelper.UpdateFlowDirection();
            }
        }

        private void StartupAfterGettingResources(object sender, StartupEventArgs e)
        {
            //convert any localized strings in BaseMapInfo from the server to localize strings
            foreach (BaseMapInfo item in parser.ConfigurationStore.BaseMaps)
            {
                // Spaces become underscores to form the resource key, e.g. Streets Map gives
                // Streets_Map; the name is replaced only when the lookup returns something other
                // than that key.
                string key = item.DisplayName.Replace(" ", "_");
                string localizedString = StringResourcesManager.Instance.GetSafe(key);
                if (key != localizedString)
                {
                    item.DisplayName = localizedString;
                }
            }

            WebClientFactory.Initialize();

            ImageUrlResolver.RegisterImageUrlResolver(new SharePointImageUrlResolver());
            {
                MainPage mainPage = new MainPage(parser);
                Utility.SetRTL(mainPage);
                this.RootVisual = mainPage;
            }
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            Logger.Instance.LogError(e.ExceptionObject);

            // if there's a MapConfiguration error, make the loading map indicator invisible
            if (e.ExceptionObject.StackTrace.Contains("ESRI.ArcGIS.Client.WebMap.MapConfiguration"))
            {
                // Reached only for exceptions whose stack trace mentions the MapConfiguration
                // type; hiding the loading indicator keeps it from staying on screen after that
                // failure.
                MainPage mainpage = Application.Current.RootVisual as MainPage;
                if (mainpage != null)
                {
                    MapCenter map = mainpage.MapCenter;
                    if (map != null && map.LoadingMapIndicator != null)
                    {
                        map.LoadingMapIndicator.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Marking every exception handled keeps the plug-in running, whatever the mode.
            e.Handled = true;

            if (parser != null && parser.IsEditMode)
            {
                // Outside edit mode the user sees nothing. In edit mode the window is shown later
                // through the dispatcher, with a layer-specific message when HandleIfLayerError
                // returns one.
                Deployment.Current.Dispatcher.BeginInvoke(() => {
                    ReportErrorToUser(e, LayerErrorHandler.HandleIfLayerError(e.ExceptionObject));
                });
            }
        }

        private void ReportErrorToUser(ApplicationUnhandledExceptionEventArgs e, string errorMessage)
        {
            if (e.ExceptionObject != null)
            {
                errorDisplay = new ErrorDisplay();
                // A non-empty message is shown with the exception's message and stack trace joined
                // as details; otherwise the exception itself is the data context.
                if (!String.IsNullOrEmpty(errorMessage))
                {
                    var errorData =
                        new ErrorData()
                        {
                            Message = errorMessage,
                            StackTrace = string.Format("{0}\n{1}", e.ExceptionObject.Message, e.ExceptionObject.StackTrace)
                        };

                    errorDisplay.DataContext = errorData;
                }
                else
                {
                    errorDisplay.DataContext = e.ExceptionObject;
                }

                if (Current != null && Current.RootVisual != null)
                {
                    // The window takes two-thirds of the page width, capped at its MaxWidth: a
                    // 900-pixel page gives 603, which drops to MaxWidth if that is smaller.
                    double maxWidth = (Current.RootVisual.RenderSize.Width * 0.67);

                    errorDisplay.Width = (maxWidth > errorDisplay.MaxWidth) ? errorDisplay.MaxWidth : maxWidth;
                }

                errorDisplay.Completed += this.errorDisplay_Completed;

                ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(Strings.ErrorOccurred, errorDisplay, false, null, null, WindowType.Floating);
            }
        }

        private void errorDisplay_Completed(object sender, EventArgs e)
        {
            // Hides the window that raised Completed, falling back to the last one created.
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.HideWindow(sender as ErrorDisplay ?? errorDisplay);
        }
    }
}
