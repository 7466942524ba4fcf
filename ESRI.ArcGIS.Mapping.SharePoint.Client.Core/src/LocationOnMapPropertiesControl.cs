/*
 * Edits a LocationFieldConfiguration through a templated control. When the template is applied, it
 * looks up six named parts. It hooks the four text boxes so that every text change pushes their
 * bound Text value to its source. It also fills both unit combo boxes from
 * Utility.GetEnumValues<DistanceUnit>() and preselects the units already in Configuration.
 * Selection changes write the chosen unit straight back to Configuration. Configuration should be
 * assigned before the template is applied; otherwise the combo boxes start with no selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// A custom field properties control for the map configuration.
    /// </summary>
    [TemplatePart(Name = PART_ZOOM_FACTOR_TEXTBOX, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_REVERSE_GEOCODING_TEXTBOX, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_MAP_WIDTH_TEXTBOX, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_MAP_HEIGHT_TEXTBOX, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_ZOOM_FACTOR_UNIT_COMBOBOX, Type = typeof(ComboBox))]
    [TemplatePart(Name = PART_REVERSE_GEOCODING_UNIT_COMBOBOX, Type = typeof(ComboBox))]
    public class LocationOnMapPropertiesControl : Control
    {
        #region Sub-components
        /// <summary>
        /// These names must match the element names in the control template. A part whose name
        /// doesn't match is returned as null, and that part is then simply left unwired.
        /// </summary>
        private const string PART_ZOOM_FACTOR_TEXTBOX = "ZoomWidthTextBox";
        private const string PART_REVERSE_GEOCODING_TEXTBOX = "ReverseGeocodingTextBox";
        private const string PART_MAP_WIDTH_TEXTBOX = "MapWidthTextBox";
        private const string PART_MAP_HEIGHT_TEXTBOX = "MapHeightTextBox";
        private const string PART_ZOOM_FACTOR_UNIT_COMBOBOX = "ZoomWidthUnitComboBox";
        private const string PART_REVERSE_GEOCODING_UNIT_COMBOBOX = "ReverseGeocodingUnitComboBox";
        #endregion

        /// <summary>
        /// Gets or sets the map configuration used by this control.
        /// </summary>
        /// <value>The map configuration being used by this control.</value>
        public LocationFieldConfiguration Configuration { get; set; }

        // Sub-components
        internal TextBox ZoomWidthTextBox { get; set; }
        /// <summary>
        /// Each part stays null until OnApplyTemplate runs, and stays null if the template lacks
        /// that part. The combo box handlers check for null before they use their part.
        /// </summary>
        internal TextBox ReverseGeocodingTextBox { get; set; }
        internal TextBox MapWidthTextBox { get; set; }
        internal TextBox MapHeightTextBox { get; set; }
        internal ComboBox ZoomWidthUnitComboBox { get; set; }
        internal ComboBox ReverseGeocodingUnitComboBox { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationOnMapPropertiesControl"/> class.
        /// </summary>
        public LocationOnMapPropertiesControl()
        {
            // Points the platform at the implicit style keyed by this type, whose template
            // supplies the named parts looked up in OnApplyTemplate.
            DefaultStyleKey = typeof(LocationOnMapPropertiesControl);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ZoomWidthTextBox = GetTemplateChild(PART_ZOOM_FACTOR_TEXTBOX) as TextBox;
            if (ZoomWidthTextBox != null)
            {
                // Removing the handler before adding it keeps a single subscription if the
                // template is applied again to the same part instance. Removing a handler that was
                // never attached has no effect.
                ZoomWidthTextBox.TextChanged -= TextBox_TextChanged;
                ZoomWidthTextBox.TextChanged += TextBox_TextChanged;
            }
            ReverseGeocodingTextBox = GetTemplateChild(PART_REVERSE_GEOCODING_TEXTBOX) as TextBox;
            if (ReverseGeocodingTextBox != null)
            {
                ReverseGeocodingTextBox.TextChanged -= TextBox_TextChanged;
                ReverseGeocodingTextBox.TextChanged += TextBox_TextChanged;
            }
            MapWidthTextBox = GetTemplateChild(PART_MAP_WIDTH_TEXTBOX) as TextBox;
            if (MapWidthTextBox != null)
            {
                MapWidthTextBox.TextChanged -= TextBox_TextChanged;
                MapWidthTextBox.TextChanged += TextBox_TextChanged;
            }
            MapHeightTextBox = GetTemplateChild(PART_MAP_HEIGHT_TEXTBOX) as TextBox;
            if (MapHeightTextBox != null)
            {
                MapHeightTextBox.TextChanged -= TextBox_TextChanged;
                MapHeightTextBox.TextChanged += TextBox_TextChanged;
            }

            // Fetched once, and the same list is used as ItemsSource for both unit combo boxes.
            var units = Mapping.Core.Utility.GetEnumValues<DistanceUnit>();
            ZoomWidthUnitComboBox = GetTemplateChild(PART_ZOOM_FACTOR_UNIT_COMBOBOX) as ComboBox;
            if (ZoomWidthUnitComboBox != null)
            {
                ZoomWidthUnitComboBox.SelectionChanged -= ZoomWidthUnitComboBox_SelectionChanged;
                ZoomWidthUnitComboBox.SelectionChanged += ZoomWidthUnitComboBox_SelectionChanged;
                // ItemsSource is set before SelectedItem so that the configured unit is already
                // among the items when it is selected. The handler is attached first, so selecting
                // a unit raises SelectionChanged and writes that same unit back to Configuration.
                if (units != null)
                    ZoomWidthUnitComboBox.ItemsSource = units;
                if (Configuration != null)
                    ZoomWidthUnitComboBox.SelectedItem = Configuration.ZoomWidthUnit;
            }
            ReverseGeocodingUnitComboBox = GetTemplateChild(PART_REVERSE_GEOCODING_UNIT_COMBOBOX) as ComboBox;
            if (ReverseGeocodingUnitComboBox != null)
            {
                ReverseGeocodingUnitComboBox.SelectionChanged -= ReverseGeocodingUnitComboBox_SelectionChanged;
                ReverseGeocodingUnitComboBox.SelectionChanged += ReverseGeocodingUnitComboBox_SelectionChanged;
                if (units != null)
                    ReverseGeocodingUnitComboBox.ItemsSource = units;
                if (Configuration != null)
                    ReverseGeocodingUnitComboBox.SelectedItem = Configuration.ReverseGeocodeToleranceUnit;
            }
        }

        /// <summary>
        /// The cast to DistanceUnit relies on the items coming from the DistanceUnit list. A null
        /// selection is ignored, so clearing the box leaves the configured unit unchanged.
        /// </summary>
        private void ZoomWidthUnitComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Configuration != null && ZoomWidthUnitComboBox != null &&
                ZoomWidthUnitComboBox.SelectedItem != null)
            {
                Configuration.ZoomWidthUnit = (DistanceUnit)ZoomWidthUnitComboBox.SelectedItem;
            }
        }

        /// <summary>
        /// Mirrors the zoom width handler, but writes to ReverseGeocodeToleranceUnit.
        /// </summary>
        private void ReverseGeocodingUnitComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Configuration != null && ReverseGeocodingUnitComboBox != null &&
                ReverseGeocodingUnitComboBox.SelectedItem != null)
            {
                Configuration.ReverseGeocodeToleranceUnit = (DistanceUnit)ReverseGeocodingUnitComboBox.SelectedItem;
            }
        }

        /// <summary>
        /// Shared by all four text boxes. It pushes the text to the bound source on every keystroke
        /// instead of waiting for the text box to lose focus.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Update binding
            if (sender is TextBox)
            {
                // UpdateSource is called without a null check. Every text box wired to this
                // handler must therefore have its Text bound in the template.
                var binding = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
            }
        }
    }
}
