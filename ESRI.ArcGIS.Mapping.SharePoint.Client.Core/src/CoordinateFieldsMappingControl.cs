using System;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// UI control to choose a coordinate field mapping
    /// </summary>
    [TemplatePart(Name = PART_LATITUDECOMBOBOX, Type = typeof(ItemsControl))]
    [TemplatePart(Name = PART_LONGITUDECOMBOBOX, Type = typeof(ItemsControl))]
    public class CoordinateFieldsMappingControl : Control
    {
        private const string PART_LATITUDECOMBOBOX = "LatitudeComboBox";
        private const string PART_LONGITUDECOMBOBOX = "LongitudeComboBox";
        private const string PART_CHOOSEFIELDSBUTTON = "ChooseFieldsButton";
        private const string PART_CREATEFIELDSBUTTON = "CreateFieldsButton";
        private const string PART_COORDINATESBUTTON = "CoordinatesButton";
        private const string PART_SHAPEBUTTON = "ShapeButton";
        private const string PART_SHAPECOMBOBOX = "ShapeComboBox";

        /// <summary>
        /// Columns to search in a datatable when auto selecting XCoordinateField column
        /// </summary>
        public static readonly List<string> XCoordinateAutoMatchCandidates = new List<string> { "ShapeX", "Longitude", "X", "-None-" };

        /// <summary>
        /// Columns to search in a datatable when auto selecting YCoordinateField column
        /// </summary>
        public static readonly List<string> YCoordinateAutoMatchCandidates = new List<string> { "ShapeY", "Latitude", "Y", "-None-" };

        /// <summary>
        /// Columns to search in a datatable when auto selecting the Shape column
        /// </summary>
        public static readonly IEnumerable<string> ShapeAutoMatchCandidates = new string[] { "Shape" };

        RadioButton coordinatesbutton;
        RadioButton shapeButton;
        ComboBox shapeComboBox;

        /// <summary>
        /// Collection of available fields to map
        /// </summary>
        public List<FieldInfo> Fields { get; set; }

        /// <summary>
        /// Description of the mapped coordinate fields
        /// </summary>
        public CoordinateFieldsMapping MappedCoordinateFields { get; set; }

        #region UI binding
        /// <summary>
        /// Provides access to the latitude selection ComboBox in this surface
        /// </summary>
        internal ComboBox LatitudeComboBox { get; private set; }

        /// <summary>
        /// Provides access to the longitude selection ComboBox in this surface
        /// </summary>
        internal ComboBox LongitudeComboBox { get; private set; }

        /// <summary>
        /// Provides access to the UI option that indicates that the user selects existing fields for geometry
        /// </summary>
        internal RadioButton ChooseFieldsButton { get; private set; }

        /// <summary>
        /// Provides access to the UI option that indicates that the user wants us to create new fields for the geometry
        /// </summary>
        internal RadioButton CreateFieldsButton { get; private set; }

        /// <summary>
        /// Event that is raised when the Init phase isd completed
        /// </summary>
        internal EventHandler InitCompleted;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="CoordinateFieldsMappingControl"/> class.
        /// </summary>
        public CoordinateFieldsMappingControl()
        {
            DefaultStyleKey = typeof(CoordinateFieldsMappingControl);
        }

        /// <summary>
        /// Selects the field in the combobox indicated by parameter found by the fieldName parameter
        /// </summary>
        /// <param name="cBox">The combobox to select field from</param>
        /// <param name="fieldName">The name of the field to select</param>
        private void SelectFieldByFieldName(ComboBox cBox, string fieldName)
        {
            if (Fields != null && cBox != null && !string.IsNullOrEmpty(fieldName))
            {
                var fieldInfo = Fields.FirstOrDefault(f => f.Name == fieldName);
                if(fieldInfo != null)
                {
                    cBox.SelectedItem = fieldInfo;
                }                
            }
        }

        /// <summary>
        /// Automatically invoked when the visual tree has been built, locate the components.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ChooseFieldsButton = GetTemplateChild(PART_CHOOSEFIELDSBUTTON) as RadioButton;
            CreateFieldsButton = GetTemplateChild(PART_CREATEFIELDSBUTTON) as RadioButton;
            coordinatesbutton = GetTemplateChild(PART_COORDINATESBUTTON) as RadioButton;
            shapeButton = GetTemplateChild(PART_SHAPEBUTTON) as RadioButton;
            LatitudeComboBox = GetTemplateChild(PART_LATITUDECOMBOBOX) as ComboBox;
        
            LongitudeComboBox = GetTemplateChild(PART_LONGITUDECOMBOBOX) as ComboBox;
            shapeComboBox = GetTemplateChild(PART_SHAPECOMBOBOX) as ComboBox;
            LatitudeComboBox.SelectionChanged += LatitudeComboBox_SelectionChanged;
            LongitudeComboBox.SelectionChanged += LongitudeComboBox_SelectionChanged;
            coordinatesbutton.Unchecked += (s, e) => Bind();
            coordinatesbutton.Checked += (s, e) => Bind();
            Bind();
            OnInitCompleted(EventArgs.Empty);
        }

        private void Bind()
        {
            if (coordinatesbutton.IsChecked == true)
            {
                if (LatitudeComboBox.SelectedItem == null)
                    SelectFirst(LatitudeComboBox);
                if (LongitudeComboBox.SelectedItem == null)
                    SelectFirst(LongitudeComboBox);
            }

            if (shapeButton.IsChecked == true)
            {
                if (shapeComboBox.SelectedItem == null)
                {
                    FieldInfo fieldInfo = SelectBestMatch(shapeComboBox, ShapeAutoMatchCandidates);
                    if (fieldInfo != null)
                    {
                        shapeComboBox.SelectedItem = fieldInfo;
                    }
                    else
                        SelectFirst(shapeComboBox);
                }
            }
        }        

        /// <summary>
        /// Invoked when init is completed
        /// </summary>
        /// <param name="e">Event args</param>
        protected virtual void OnInitCompleted(EventArgs e)
        {
            if (InitCompleted != null)
                InitCompleted(this, e);
        }

        /// <summary>
        /// Finds the field associated with a column name
        /// </summary>
        /// <param name="columnNames">Column name to search for</param>
        /// <returns>Associated FieldType, if there is any, null otherwise</returns>
        private FieldInfo getFieldInfo(IEnumerable<string> columnNames)
        {
            if (Fields != null)
            {
                foreach (string columnName in columnNames)
                {
                    FieldInfo fieldInfo = Fields.FirstOrDefault(f => string.Compare(f.Name, columnName, StringComparison.OrdinalIgnoreCase) == 0);
                    if (fieldInfo != null)
                    {
                        return fieldInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the best match from a ComboBoxes itemsource based on componentnames provided as an argument
        /// </summary>
        /// <param name="box">Combobox to select from</param>
        /// <param name="columnNames">Column names in prioritized order</param>
        /// <returns>Found field, null if no FieldInfo is found</returns>
        private FieldInfo SelectBestMatch(ComboBox box, IEnumerable<string> columnNames)
        {
            if (box != null)
            {
                if (box.Items.Count > 0)
                {
                    IEnumerable<FieldInfo> fieldInfo = box.ItemsSource as IEnumerable<FieldInfo>;
                    if (fieldInfo != null)
                    {
                        foreach (var columnName in columnNames)
                        {
                            FieldInfo match = fieldInfo.FirstOrDefault(f => string.Compare(f.Name, columnName, StringComparison.OrdinalIgnoreCase) == 0);
                            if (match != null)
                            {
                                return match;
                            }
                        }
                    }
                }
            }

            return null;
        }        

        /// <summary>
        /// Selects the first item in a combobox
        /// </summary>
        /// <param name="box">Combobox to select the first item in</param>
        private void SelectFirst(ComboBox box)
        {
            if(box != null)
            {
                if(box.Items.Count > 0)
                {
                    box.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Performs a mapping as soon as the SelectedIndex is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LatitudeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MappedCoordinateFields == null) return;
            MappedCoordinateFields.YCoordinateFieldName = (LatitudeComboBox.SelectedItem as FieldInfo).Name;
        }

        /// <summary>
        /// Performs a mapping as soon as the SelectedIndex is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LongitudeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MappedCoordinateFields == null) return;
            MappedCoordinateFields.XCoordinateFieldName = (LongitudeComboBox.SelectedItem as FieldInfo).Name;
        }
    }
}
