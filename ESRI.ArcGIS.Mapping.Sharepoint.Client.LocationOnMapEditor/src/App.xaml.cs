namespace ESRI.ArcGIS.Mapping.Sharepoint.Client.LocationOnMapEditor
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using ESRI.ArcGIS.Mapping.Controls;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
    using ESRI.ArcGIS.Mapping.Core.SatelliteResources;

    /// <summary>
    /// Hosting class for Silverlight client application entry point.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Parser for arguments passed into Silverlight app.
        /// </summary>
        private StartupArgumentParser parser;         
        
        /// <summary>
        /// The number of errors between XAML bindings and the XAML views.
        /// </summary>
        private int _CurrentErrorsCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            // Startup is hooked before InitializeComponent so the handler is in place before any
            // startup work runs.
            this.Startup += this.Application_Startup;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        /// <summary>
        /// Application start or startup event. It is used construct main page passing through Startup event arguments initialization parameters.
        /// </summary>
        /// <param name="sender">Instance that triggers the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The parser is kept in a field because the binding-error handler later needs its
            // hidden validation field ID.
            this.parser = new StartupArgumentParser();
            this.parser.Parse(e.InitParams);

            if (this.parser.Culture != null)
            {
                // Both the formatting culture and the UI culture follow the culture passed in, so
                // numbers, dates and resources agree.
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = this.parser.Culture;

                string culture = this.parser.Culture.Name;
                Xap resourcesLoader = new Xap();
                // A full culture name such as a region-specific one may have no resource package;
                // the two-letter language is tried next, and if neither is supported startup goes
                // on with the default resources.
                if (!resourcesLoader.IsSupportedLanguage(culture))
                {
                    culture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    if (!resourcesLoader.IsSupportedLanguage(culture))
                    {
                        this.StartupAfterGettingResources(sender, e);
                        return;
                    }
                }

                // The satellite resources path is built from the main package path, for example
                // /xap/editor.xap becomes /xap/fr/editor.resources.xap for culture "fr".
                string cultureRelativeUri = string.Format("/xap/{0}/", culture);
                // The path is lowercased before the replace so a "/XAP/" segment is also matched.
                string resourcesUri = System.Windows.Application.Current.Host.Source.AbsolutePath.ToLower().Replace("/xap/", cultureRelativeUri);
                resourcesUri = resourcesUri.Replace(".xap", ".resources.xap");
                // Any query string is dropped so the resources request points at the package file
                // itself.
                if (resourcesUri.Contains("?"))
                {
                    resourcesUri = resourcesUri.Substring(0, resourcesUri.IndexOf("?", StringComparison.OrdinalIgnoreCase));
                }

                // The main page is only built once the resources package has been loaded, so
                // localized strings are available when the UI is created.
                resourcesLoader.Load(resourcesUri, (s, e2) => this.StartupAfterGettingResources(sender, e));
            }
            else
            {
                this.StartupAfterGettingResources(sender, e);
            }
        }

        /// <summary>
        /// Application startup logic executed after thr application resources are retrieved.
        /// </summary>
        /// <param name="sender">Instance that triggers the event.</param>
        /// <param name="e">Event arguments.</param>
        private void StartupAfterGettingResources(object sender, StartupEventArgs e)
        {
            // WebClientFactory is initialized before the page becomes the root visual.
            MainPage mainPage = new MainPage(this.parser);
            mainPage.BindingValidationError += this.mainPage_BindingValidationError;
            WebClientFactory.Initialize();
            this.RootVisual = mainPage;
            Utility.SetRTL(mainPage);
        }
        
        /// <summary>
        /// Update hidden input value with a flag indicating whether there are errors on XAML bindings to the XAML views
        /// </summary>
        /// <param name="sender">Instance that triggers the event.</param>
        /// <param name="e">Event arguments.</param>
        private void mainPage_BindingValidationError(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            // The count moves by one per added or removed validation error, so the page sees a
            // failed flag while at least one binding error remains.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                this._CurrentErrorsCount++;
            }
            else if (e.Action == ValidationErrorEventAction.Removed)
            {
                this._CurrentErrorsCount--;
            }

            bool result = this._CurrentErrorsCount > 0;
            // The flag is written as a JSON boolean so the hosting page can read it like the other
            // hidden field values.
            SetValueInHiddentInputElement(this.parser.HiddenValidationFailedFieldClientID, JsonSerializer.Serialize<bool>(result));
        }

        /// <summary>
        /// Set value in specified input HTML element.
        /// </summary>
        /// <param name="clientId">Client ID of element to be updated.</param>
        /// <param name="value">Value to set into input element.</param>
        internal static void SetValueInHiddentInputElement(string clientId, string value)
        {
            // A null or empty ID means the page gave no hidden field, and the call does nothing.
            if (string.IsNullOrEmpty(clientId))
            {
                return;
            }

            HtmlElement hiddenTextArea = HtmlPage.Document.GetElementById(clientId);

            if (hiddenTextArea != null)
            {
                hiddenTextArea.SetAttribute("value", value);
            }
        }

        /// <summary>
        /// Custom exception handling for unhandled exceptions when debugger is not attached - displaying window with exception description.
        /// </summary>
        /// <param name="sender">Instance that triggers the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached the exception is left unhandled so it breaks into the
            // debugger; otherwise it is logged and shown and the application keeps running.
            if (!Debugger.IsAttached)
            {
                e.Handled = true;
                if (e.ExceptionObject != null)
                {
                    ESRI.ArcGIS.Mapping.Controls.Logger.Instance.LogError(e.ExceptionObject);
                    MessageBoxDialog.Show(e.ExceptionObject.Message, null, true);
                }
            }
        }
    }
}
