/*
 * Final options page of the wizard. The constructor binds the page to the association data when it
 * exists. It also gives the options control the site URL and root visual, and offers task creation
 * only when the location field configuration has no place-name lookup. Back returns to address
 * field mapping, OK finishes the wizard, and Cancel cancels it.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    using ESRI.ArcGIS.Client;
    using Miroren;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class WorkflowOptionsStep : Page    
    {
        public WorkflowOptionsStep()
        {
            InitializeComponent();
            var app = WizardApplication.Instance;
            var vm = app.ViewModel;
            // When there is no association data, the DataContext is left unset rather than set to
            // null.
            if (vm.GeocodeWorkflowAssociationData != null) {
                this.DataContext = vm.GeocodeWorkflowAssociationData;
            }
            WorkflowOptionsControl.SiteUrl = app.SiteUrl;
            WorkflowOptionsControl.RootVisual = app.RootVisual;
            // The create-task option appears only without a place-name lookup: a null
            // PlaceNameLookupInfo gives true, and any lookup hides it.
            WorkflowOptionsControl.ShowCreateTask = vm.LocationFieldConfiguration.PlaceNameLookupInfo==null;
        }

        void WorkflowOptionsBackButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            IWizardApplication wizardApp = System.Windows.Application.Current as IWizardApplication;
            if (wizardApp != null) {
                wizardApp.NavigateToUrl(new System.Uri("/AddressFieldsMappingStep", System.UriKind.Relative));
            }
        }

        void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            IWizardApplication wizardApp = System.Windows.Application.Current as IWizardApplication;
            if (wizardApp != null) {
                // OK ends the wizard directly; the step only moves on through FinishWizard.
                wizardApp.FinishWizard();
            }
        }

        void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            var wizardApp = Application.Current as IWizardApplication;
            if (wizardApp != null) {
                wizardApp.CancelWizard();
            }
        }
    }
}
