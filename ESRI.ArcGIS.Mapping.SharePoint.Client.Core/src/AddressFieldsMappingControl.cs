/*
 * Lets the user say which list column holds each address part of the chosen locator (or each
 * field of a place-name lookup). One row per address part is shown with a drop-down of the list's
 * columns; a choice is written into MappedAddressFields (address part name to column name) as the
 * AddressFieldMappingChangedBehavior on the row's drop-down reports it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [TemplatePart(Name = PART_ADDRESSFIELDSITEMSCONTROL, Type = typeof(ItemsControl))]
    public class AddressFieldsMappingControl : Control
    {
        private const string PART_ADDRESSFIELDSITEMSCONTROL = "AddressFieldsItemsControl";

        private ItemsControl addressFieldsItemsControl;

        /// <summary>
        /// The list's columns that an address part can be mapped to.
        /// </summary>
        public List<FieldInfo> Fields { get; set; }

        /// <summary>
        /// The locator whose address fields are mapped.
        /// </summary>
        public LocatorInfo LocatorInfo { get; set; }

        /// <summary>
        /// A place-name lookup whose fields are mapped instead of the locator's.
        /// </summary>
        public PlaceNameLookupInfo PlaceNameLookupInfo { get; set; }

        /// <summary>
        /// Address part name to column name.
        /// </summary>
        public AddressFieldsMappingCollection MappedAddressFields { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddressFieldsMappingControl"/> class.
        /// </summary>
        public AddressFieldsMappingControl()
        {
            DefaultStyleKey = typeof(AddressFieldsMappingControl);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            addressFieldsItemsControl = GetTemplateChild(PART_ADDRESSFIELDSITEMSCONTROL) as ItemsControl;
            RefreshBindings();
        }

        /// <summary>
        /// Rebuilds the rows from the current locator or place-name lookup, selecting the columns
        /// already mapped.
        /// </summary>
        public void RefreshBindings()
        {
            if (addressFieldsItemsControl == null)
                return;

            var rows = new List<AddressFieldMapping>();
            if (PlaceNameLookupInfo != null && PlaceNameLookupInfo.Fields != null)
                rows.AddRange(PlaceNameLookupInfo.Fields.Select(f => createRow(f.Name, f.DisplayName)));
            else if (LocatorInfo != null && LocatorInfo.LocatorAddressFields != null)
                rows.AddRange(LocatorInfo.LocatorAddressFields.Select(f => createRow(f.Name, f.Alias)));
            addressFieldsItemsControl.ItemsSource = rows;
        }

        /// <summary>
        /// Called by AddressFieldMappingChangedBehavior when a row's drop-down changes: maps that
        /// row's address part to the chosen column.
        /// </summary>
        public void RaiseFieldMappingChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var row = comboBox != null ? comboBox.DataContext as AddressFieldMapping : null;
            var field = comboBox != null ? comboBox.SelectedItem as FieldInfo : null;
            if (row == null || field == null || MappedAddressFields == null)
                return;
            row.SelectedField = field;
            MappedAddressFields[row.Name] = field.Name;
        }

        private AddressFieldMapping createRow(string name, string displayName)
        {
            string mapped = null;
            if (MappedAddressFields != null && name != null)
                MappedAddressFields.TryGetValue(name, out mapped);
            return new AddressFieldMapping
            {
                Name = name,
                DisplayName = string.IsNullOrEmpty(displayName) ? name : displayName,
                Fields = Fields,
                SelectedField = Fields != null && mapped != null ? Fields.FirstOrDefault(f => f.Name == mapped) : null
            };
        }

        /// <summary>
        /// One row of the control: an address part and the columns it can be mapped to.
        /// </summary>
        public class AddressFieldMapping
        {
            public string Name { get; set; }
            public string DisplayName { get; set; }
            public List<FieldInfo> Fields { get; set; }
            public FieldInfo SelectedField { get; set; }
        }
    }
}
