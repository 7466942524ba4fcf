/*
 * Lets the user pick the locator a location column geocodes with. The locators come from the
 * configuration store (read through the store provider when no store is given), with the ArcGIS
 * Online world geocoder added when its URL is known. The chosen locator is written to the location
 * field configuration; the locator under the mouse is shown in the details part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [TemplatePart(Name = PART_LOCATORSLISTBOX, Type = typeof(ListBox))]
    [TemplatePart(Name = PART_LOCATORDETAILS, Type = typeof(FrameworkElement))]
    public class SelectLocatorControl : Control
    {
        private const string PART_LOCATORSLISTBOX = "LocatorsListBox";
        private const string PART_LOCATORDETAILS = "LocatorDetails";

        private ListBox locatorsListBox;
        private FrameworkElement locatorDetails;

        /// <summary>
        /// The configuration store whose locators are offered; read from ConfigurationStoreProvider when null.
        /// </summary>
        public ConfigurationStore ConfigurationStore { get; set; }

        public ConfigurationStoreProvider ConfigurationStoreProvider { get; set; }

        /// <summary>
        /// The configuration that receives the chosen locator.
        /// </summary>
        public LocationFieldConfiguration LocationFieldConfiguration { get; set; }

        public Panel RootVisual { get; set; }

        public string WorldGeocoderUrl { get; set; }

        /// <summary>
        /// Raised once the locators are in the list.
        /// </summary>
        public event EventHandler listBoxDataReady;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectLocatorControl"/> class.
        /// </summary>
        public SelectLocatorControl()
        {
            DefaultStyleKey = typeof(SelectLocatorControl);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (locatorsListBox != null)
                locatorsListBox.SelectionChanged -= LocatorsListBox_SelectionChanged;
            locatorsListBox = GetTemplateChild(PART_LOCATORSLISTBOX) as ListBox;
            locatorDetails = GetTemplateChild(PART_LOCATORDETAILS) as FrameworkElement;
            if (locatorsListBox != null)
                locatorsListBox.SelectionChanged += LocatorsListBox_SelectionChanged;

            if (ConfigurationStore != null || ConfigurationStoreProvider == null)
            {
                bindLocators();
                return;
            }
            ConfigurationStoreProvider.GetConfigurationStoreCompleted += (s, e) =>
            {
                ConfigurationStore = e.ConfigurationStore;
                bindLocators();
            };
            ConfigurationStoreProvider.GetConfigurationStoreFailed += (s, e) => bindLocators();
            ConfigurationStoreProvider.GetConfigurationStoreAsync(null);
        }

        /// <summary>
        /// Called by MouseOverLocatorItemBehavior when the mouse enters a locator item: shows that
        /// item's locator in the details part.
        /// </summary>
        public void RaiseMouseOverListItem(object sender, MouseEventArgs e)
        {
            var item = sender as FrameworkElement;
            if (item != null && locatorDetails != null)
                locatorDetails.DataContext = item.DataContext as LocatorInfo;
        }

        private void bindLocators()
        {
            var locators = new List<LocatorInfo>();
            if (ConfigurationStore != null && ConfigurationStore.Locators != null)
                locators.AddRange(ConfigurationStore.Locators);
            if (!string.IsNullOrEmpty(WorldGeocoderUrl) && !locators.Any(l => string.Equals(l.Url, WorldGeocoderUrl, StringComparison.OrdinalIgnoreCase)))
            {
                locators.Insert(0, new LocatorInfo
                {
                    Url = WorldGeocoderUrl,
                    Name = "ArcGIS Online",
                    DisplayName = "ArcGIS Online",
                    LocatorType = LocatorType.ArcGIS
                });
            }

            if (locatorsListBox != null)
            {
                locatorsListBox.ItemsSource = locators;
                LocatorInfo current = LocationFieldConfiguration != null ? LocationFieldConfiguration.LocatorInfo : null;
                LocatorInfo selected = (current != null ? locators.FirstOrDefault(l => string.Equals(l.Url, current.Url, StringComparison.OrdinalIgnoreCase)) : null)
                    ?? locators.FirstOrDefault(l => l.IsDefault)
                    ?? locators.FirstOrDefault();
                locatorsListBox.SelectedItem = selected;
                if (locatorDetails != null)
                    locatorDetails.DataContext = selected;
            }

            if (listBoxDataReady != null)
                listBoxDataReady(this, EventArgs.Empty);
        }

        private void LocatorsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var locator = locatorsListBox.SelectedItem as LocatorInfo;
            if (locator != null && LocationFieldConfiguration != null)
                LocationFieldConfiguration.LocatorInfo = locator;
        }
    }
}
