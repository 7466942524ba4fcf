/*
 * Lets the user match the list's fields to the address inputs of the chosen geocoder, as one page
 * of a navigation-based wizard. The constructor fills the mapping control from the shared wizard
 * view model's saved location configuration. It subscribes a handler so that later LocatorInfo
 * changes on the view model reach the control. That handler is detached when the user leaves the
 * page and re-attached when they return. The buttons go back to the locator step, go on to the
 * workflow options, finish the wizard in sandbox mode, or cancel.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard.Resources;
using ESRI.ArcGIS.Mapping.Core;
using System;
using ESRI.ArcGIS.Client;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
    public partial class AddressFieldsMappingStep : Page
    {
        public AddressFieldsMappingStep()
        {
            InitializeComponent();

            var viewModel = WizardApplication.Instance.ViewModel;

            // The handler is kept in a field so the same delegate instance can later be removed
            // from PropertyChanged. It reacts only to the "LocatorInfo" property and pushes the
            // new value into the control before refreshing its bindings.
            locatorChangedHandler = delegate(object o, PropertyChangedEventArgs e)
                                             {
                                                 if (e.PropertyName == "LocatorInfo")
                                                 {
                                                     AddressFieldsMappingControl.LocatorInfo = viewModel.LocatorInfo;
                                                     AddressFieldsMappingControl.RefreshBindings();
                                                 }
                                             };
            viewModel.PropertyChanged += locatorChangedHandler;
            
            AddressFieldsMappingControl.Fields = viewModel.Fields;
            
          
            // With no saved location configuration, the locator, the place-name lookup and the
            // field mapping all start as null.
            AddressFieldsMappingControl.LocatorInfo = viewModel.LocationFieldConfiguration != null ? viewModel.LocationFieldConfiguration.LocatorInfo : null;
            AddressFieldsMappingControl.PlaceNameLookupInfo = viewModel.LocationFieldConfiguration != null ? viewModel.LocationFieldConfiguration.PlaceNameLookupInfo : null;
            AddressFieldsMappingControl.MappedAddressFields = viewModel.LocationFieldConfiguration != null ? viewModel.LocationFieldConfiguration.AddressFieldsMapping : null;

          

            // A locator without a place-name lookup is copied back into the view model and checked
            // against its URL. In every other case, including no locator at all, the global
            // geocoder UI is hidden and single-column mode is turned off.
            if (AddressFieldsMappingControl.LocatorInfo != null && AddressFieldsMappingControl.PlaceNameLookupInfo ==null)
            {
                viewModel.LocatorInfo = AddressFieldsMappingControl.LocatorInfo;
                viewModel.IfWorldGeocoder(AddressFieldsMappingControl.LocatorInfo.Url);
            }else
            {
                viewModel.GlobalGeocoderUiVisibility = Visibility.Collapsed;
                viewModel.IsSingleColumn = false;
            }
            if (AddressFieldsMappingControl.LocatorInfo != null)
            {
                var rm = new StringResourcesManager();
                // Each address field's alias is replaced by a localized prompt looked up under the
                // alias plus "Prompt". For example, the alias "City" is looked up as "CityPrompt".
                // When the lookup gives null or empty, the alias is kept. The objects are changed
                // in place, so the change shows wherever this LocatorInfo is referenced.
                foreach (var addressField in AddressFieldsMappingControl.LocatorInfo.LocatorAddressFields)
                {                   
                    var prompt = rm.Get(addressField.Alias + "Prompt");
                    if (!string.IsNullOrEmpty(prompt))
                    {
                        addressField.Alias = prompt;
                    }
                }
            }

            // In sandbox mode this button finishes the wizard instead of advancing, which matches
            // the branch in its click handler.
            AddressFieldsNextButton.Content = WizardApplication.Instance.IsSandbox
                                                  ? Strings.OK
                                                  : Strings.Next;

            
        }

        private PropertyChangedEventHandler locatorChangedHandler;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = WizardApplication.Instance.ViewModel;
            // The handler is removed before it is added, so that a page entered again, including
            // right after the constructor subscribed, ends up with a single subscription and not
            // two.
            viewModel.PropertyChanged -= locatorChangedHandler;
            viewModel.PropertyChanged += locatorChangedHandler;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Detaching here stops a page that is no longer shown from reacting to locator
            // changes.
            WizardApplication.Instance.ViewModel.PropertyChanged -= locatorChangedHandler;
        }

        private void AddressFieldsBackButton_Click(object sender, RoutedEventArgs e)
        {
            // If the current application does not implement IWizardApplication, the button does
            // nothing.
            var wizardApplication = Application.Current as IWizardApplication;
            if (wizardApplication != null)
            {
                wizardApplication.NavigateToUrl(new Uri("/LocatorWizardStep", UriKind.Relative));
            }
        }

        private void AddressFieldsNextButton_Click(object sender, RoutedEventArgs e)
        {
            var wizardApplication = Application.Current as IWizardApplication;
            if (wizardApplication != null)
            {
                if (wizardApplication.IsSandbox)
                {
                    wizardApplication.FinishWizard();
                }
                else
                {
                    wizardApplication.NavigateToUrl(new Uri("/WorkflowOptionsStep", UriKind.Relative));
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var wizardApplication = Application.Current as IWizardApplication;
            if (wizardApplication != null)
            {
                wizardApplication.CancelWizard();
            }
        }
    }
}
