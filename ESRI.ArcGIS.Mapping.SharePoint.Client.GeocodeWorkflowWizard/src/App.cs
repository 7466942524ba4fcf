/*
 * Hosts a Silverlight wizard for geocode workflow settings inside an HTML page. At startup it
 * parses the init parameters and, if a culture is given, switches the thread culture and loads a
 * matching satellite resources xap before building the page. The parsed values are copied into the
 * shared WizardApplication instance and its view model, which the main page binds to. Finishing
 * writes view model data as JSON into hidden inputs on the host page and clicks a page button to
 * post back, while cancelling clicks another button. The parser field is set at startup and read
 * by every later call.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {

    public partial class App : Application, IWizardApplication {

        /// <summary>
        /// Assigned only in Application_Startup; FinishWizard and CancelWizard use it without a
        /// null check, while IsSandbox checks for null.
        /// </summary>
        private StartupArgumentParser parser;

        public App() {
            Startup += Application_Startup;
            this.UnhandledException += Application_UnhandledException;
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e) {
            parser = new StartupArgumentParser();
            parser.Parse(e.InitParams);
            if (parser.Culture != null) {
                CultureInfo newCulture = parser.Culture;
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = newCulture;

                String newCultureName = newCulture.Name;

                ESRI.ArcGIS.Mapping.Core.SatelliteResources.Xap resources = new ESRI.ArcGIS.Mapping.Core.SatelliteResources.Xap();
                // Falls back from the full culture name to its two-letter language, e.g. "fr-CA"
                // then "fr"; if neither is supported, startup goes ahead without loading
                // resources.
                if (!resources.IsSupportedLanguage(newCultureName)) {
                    newCultureName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    if (!resources.IsSupportedLanguage(newCultureName)) {
                        StartupAfterGettingResources(sender, e);
                        return;
                    }
                }

                // Example: a host path "/app/xap/wizard.xap" with "de" becomes
                // "/app/xap/de/wizard.resources.xap"; the whole path is lowercased first, so both
                // Replace calls match case-insensitively.
                String langPath = String.Format("/xap/{0}/", newCultureName);
                String resourcesUrl = Application.Current.Host.Source.AbsolutePath.ToLower().Replace("/xap/", langPath);
                resourcesUrl = resourcesUrl.Replace(".xap", ".resources.xap");
                if (resourcesUrl.Contains("?"))
                    resourcesUrl = resourcesUrl.Substring(0, resourcesUrl.IndexOf("?", StringComparison.Ordinal));

                // Page creation waits for this load to finish, because startup only continues in
                // the callback, whose two arguments are ignored.
                resources.Load(resourcesUrl, (param0, param1) => StartupAfterGettingResources(sender, e));
            }
            else
                StartupAfterGettingResources(sender, e);
        }

        /// <summary>
        /// Parsed values must reach the singleton before MainPage is built and bound; view model
        /// properties are replaced only when the parser supplied non-null values, so any existing
        /// values are kept otherwise.
        /// </summary>
        private void StartupAfterGettingResources(object sender, StartupEventArgs e) {
            WizardApplication app = WizardApplication.Instance;
            app.ConfigurationStoreFileUrl = parser.StartupConfigurationStoreFileUrl;
            app.SiteUrl = parser.SiteUrl;
            app.RootSiteUrl = parser.RootSiteUrl;
            app.IsSandbox = parser.IsSandbox;
            app.ConfigurationStore = parser.ConfigurationStore;
            if (parser.Fields != null) {
                app.ViewModel.Fields = parser.Fields;
            }
            if (parser.GeocodeWorkflowAssociationData != null) { 
                app.ViewModel.GeocodeWorkflowAssociationData = parser.GeocodeWorkflowAssociationData;
            }
            if (parser.LocationFieldConfiguration != null) {
                app.ViewModel.LocationFieldConfiguration = parser.LocationFieldConfiguration;
            }
            // The logged-in user fills in the association's user only when association data exists
            // and has no user yet.
            if (app.ViewModel.GeocodeWorkflowAssociationData != null && app.ViewModel.GeocodeWorkflowAssociationData.User == null) {
                app.ViewModel.GeocodeWorkflowAssociationData.User = parser.LoggedInUser;
            }

            WebClientFactory.Initialize();
            MainPage page = new MainPage();
            page.DataContext = app.ViewModel;
            Utility.SetRTL(page);
            this.RootVisual = page;
            // The application's RootVisual is the page itself, which NavigateToUrl casts to
            // INavigationContainer, while WizardApplication gets the page's LayoutRoot.
            app.RootVisual = page.LayoutRoot;
        }

        /// <summary>
        /// With a debugger attached the exception is left unhandled; otherwise it is marked
        /// handled, logged and shown in a dialog.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) {
            if (!Debugger.IsAttached) {
                e.Handled = true;
                if (e.ExceptionObject != null) {
                    Logger.Instance.LogError(e.ExceptionObject);
                    MessageBoxDialog.Show(e.ExceptionObject.Message, (MessageBoxClosedEventHandler)null, true);
                }
            }
        }

        /// <summary>
        /// Does nothing when the root visual is not an INavigationContainer, including before
        /// startup has set it.
        /// </summary>
        public void NavigateToUrl(Uri uri) {
            INavigationContainer container = this.RootVisual as INavigationContainer;
            if (container != null) {
                container.NavigateToUrl(uri);
            }
        }

        /// <summary>
        /// Both hidden fields are written before the click, so the postback carries the serialized
        /// association data and location configuration.
        /// </summary>
        public void FinishWizard() {
            ViewModel viewModel = WizardApplication.Instance.ViewModel;
            setValueInHiddentInputElement(parser.HiddenFieldClientID, JsonSerializer.Serialize<GeocodeWorkflowAssociationData>(viewModel.GeocodeWorkflowAssociationData));
            setValueInHiddentInputElement(parser.HiddenLocationFieldConfigurationFieldClientID, JsonSerializer.Serialize<LocationFieldConfiguration>(viewModel.LocationFieldConfiguration));
            causePostBackByButtonClick(parser.OkButtonClientID);
        }

        public void CancelWizard() {
            causePostBackByButtonClick(parser.CancelButtonClientID);
        }

        public Boolean IsSandbox {
            get {
                return parser != null && parser.IsSandbox;
            }
        }

        /// <summary>
        /// Returns silently when the id is empty or no element has that id.
        /// </summary>
        private void causePostBackByButtonClick(String clientId) {
            if (String.IsNullOrEmpty(clientId))
                return;
            HtmlElement okButton = HtmlPage.Document.GetElementById(clientId);
            if (okButton != null)
                okButton.Invoke("click");
        }
        private void setValueInHiddentInputElement(String clientId, String value) {
            if (String.IsNullOrEmpty(clientId))
                return;
            HtmlElement hiddenField = HtmlPage.Document.GetElementById(clientId);
            if (hiddenField != null) {
                hiddenField.SetAttribute("value", value);
            }
        }
    }
}
