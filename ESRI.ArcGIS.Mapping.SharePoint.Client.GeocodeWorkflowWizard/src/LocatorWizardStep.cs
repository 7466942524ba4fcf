/*
 * Locator page that feeds the embedded locator control from the shared WizardApplication and keeps
 * the page busy until that control reports its data ready. The constructor passes the control the
 * geocoder URL found at sign-in, a file configuration store provider that reads
 * ConfigurationStoreFileUrl as a URL, the root visual, the location field configuration and the
 * store. It then binds the spinner and the Next button to the view model's IsInitialized. The
 * buttons go forward to address field mapping, back to sign-in, or cancel.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    using Core;
    using ESRI.ArcGIS.Mapping.Core;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public partial class LocatorWizardStep : Page {

        public LocatorWizardStep() {
            InitializeComponent();
            WizardApplication app = WizardApplication.Instance;
            LocatorWizardStepControl.WorldGeocoderUrl = app.ViewModel.WorldGeocoderUrl;
            var fileConfigurationStoreProvider = new ESRI.ArcGIS.Mapping.Core.FileConfigurationStoreProvider() {
                ConfigurationFile = new DataFile { IsUrl = true, Path = app.ConfigurationStoreFileUrl }
            };
            LocatorWizardStepControl.RootVisual = app.RootVisual;
            LocatorWizardStepControl.ConfigurationStoreProvider = fileConfigurationStoreProvider;
            LocatorWizardStepControl.LocationFieldConfiguration = app.ViewModel.LocationFieldConfiguration;
            LocatorWizardStepControl.ConfigurationStore = app.ConfigurationStore;
            // When the control reports its list data ready, IsInitialized turns true, which
            // updates the spinner and enables Next through the bindings below.
            LocatorWizardStepControl.listBoxDataReady += delegate { app.ViewModel.IsInitialized = true; };
            // The page binds to the association data while the bindings below take the view model
            // as an explicit Source.
            DataContext = app.ViewModel.GeocodeWorkflowAssociationData;
            // The view model is shared, so IsInitialized is reset each time the page is built.
            // Returning to this step therefore shows the spinner and disables Next again until the
            // control reports ready.
            app.ViewModel.IsInitialized = false;
            var b1 = new Binding("Visibility");
            b1.Source = app.ViewModel;
            b1.Path = new PropertyPath("IsInitialized");
            b1.Mode = BindingMode.TwoWay;
            // IsInitialized passes through ReverseVisibilityConverter to become the spinner's
            // Visibility.
            b1.Converter = new ReverseVisibilityConverter();
            spinner.SetBinding(VisibilityProperty, b1);
            var b2 = new Binding("Visibility");
            b2.Source = app.ViewModel;
            b2.Path = new PropertyPath("IsInitialized");
            b2.Mode = BindingMode.TwoWay;
            // There is no converter here, so the boolean goes straight to IsEnabled: Next is
            // usable exactly while IsInitialized is true.
            LocatorNextButton.SetBinding(IsEnabledProperty, b2);
        }

        void LocatorNextButton_Click(object sender, RoutedEventArgs e) {
            IWizardApplication wizardApp = System.Windows.Application.Current as IWizardApplication;
            if (wizardApp != null) {
                wizardApp.NavigateToUrl(new System.Uri("/AddressFieldsMappingStep", System.UriKind.Relative));
            }
        }

        void LocatorBackButton_Click(object sender, RoutedEventArgs e) {
            IWizardApplication wizardApp = System.Windows.Application.Current as IWizardApplication;
            if (wizardApp != null) {
                wizardApp.NavigateToUrl(new System.Uri("/AGOLSignInStep", System.UriKind.Relative));
            }
        }

        void CancelButton_Click(object sender, RoutedEventArgs e) {            
            var wizardApp = Application.Current as IWizardApplication;
            if (wizardApp != null) {
                wizardApp.CancelWizard();
            }
        }
    }
}
