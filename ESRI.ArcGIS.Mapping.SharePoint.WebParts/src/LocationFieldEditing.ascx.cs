/*
 * The control edits a location-on-map column's settings by pointing a host element at a hosted
 * page and passing data to it through two hidden fields. On the first render of a request that is
 * neither a postback nor a callback, it writes two JSON values into those hidden fields: a sorted
 * list of the list fields the user can pick, and the field's current configuration. It then builds
 * the hosted page URL with query parameters that carry the hidden fields' client IDs. On save,
 * OnSaveChange allows only one location column per list. It then reads back the configuration JSON
 * the client left in the hidden field, rejects unset X/Y columns, and stores the JSON on the field
 * through SetConfiguration. InitializeWithField sets locField, which the render path needs in
 * order to load the existing configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Resources;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using System.Xml.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    /// <summary>
    /// This is the essential code for the  field type configuration 
    /// control that fill collect/configure specified information 
    /// regarding a field type setting.
    /// </summary>
    public class LocationOnMapCustomFieldEditorControl : UserControl, IFieldEditor
    {
        /// <summary>
        /// Host element whose src attribute is set in initializeEmfComponent to the hosted editing
        /// page URL.
        /// </summary>
        protected HtmlControl locationOnMapWidgetEditHost;

        /// <summary>
        /// Returning true makes the editor appear in its own section of the field settings page.
        /// </summary>
        public bool DisplayAsNewSection
        {
            get { return true; }
        }

        /// <summary>
        /// Field being edited. It is null until InitializeWithField runs, and it stays null when
        /// the field is not a LocationOnMapCustomField, for example a column that is still being
        /// created.
        /// </summary>
        private LocationOnMapCustomField locField;

        /// <summary>
        /// Carries the configuration JSON out to the client page and, on post, back into
        /// OnSaveChange through GetConfiguration.
        /// </summary>
        protected HiddenField hdnLocationFieldConfiguration;

        /// <summary>
        /// Carries the JSON list of selectable fields to the client. Server code here writes it but
        /// never reads it back.
        /// </summary>
        protected HiddenField hdnListFieldsHiddenField;

        /// <summary>
        /// This should be initialized with the LME config/settings
        /// </summary>
        /// <param name="field"></param>
        public void InitializeWithField(SPField field)
        {
            // The as cast yields null for any other field type, and the later code treats null as
            // "no existing configuration".
            locField = field as LocationOnMapCustomField;

            // Makes sure the child controls, including the hidden fields, are created before later
            // handlers touch them.
            this.EnsureChildControls();
        }

        /// <summary>
        /// Perform some validation on switching fields.. first... it shouldn't be possible to have more than
        /// one map column in a list... what if you change this field's name from map to something else using the wizard?
        /// </summary>
        /// <param name="field"></param>
        /// <param name="isNewField"></param>
        public void OnSaveChange(SPField field, bool isNewField)
        {
            // A new column is checked before it exists. Finding any location field already on the
            // list means adding this one would make two, so the user is sent to the error page.
            if (isNewField)
            {
                SPField testField = SharepointUtils.GetFirstFieldOfTypeName(field.ParentList, "ESRI.ArcGIS.Mapping.SharePoint.Location");
                if (testField != null)
                    SPUtility.TransferToErrorPage(ESRI.ArcGIS.Mapping.SharePoint.Core.Resources.Strings.SingleLocationColumnMessage);
            }

            // Covers the case where the list already holds more than one location column, whether
            // the field is new or not.
            if (SharepointUtils.GetNumOfFieldOfTypeName(field.ParentList, "ESRI.ArcGIS.Mapping.SharePoint.Location") > 1)
            {
                SPUtility.TransferToErrorPage(ESRI.ArcGIS.Mapping.SharePoint.Core.Resources.Strings.SingleLocationColumnMessage);
            }

            // The field handed over at save time replaces the one from InitializeWithField.
            // Non-location fields skip the rest of the save.
            locField = field as LocationOnMapCustomField;

            if (locField == null)
                return;

            //since this CONTROL is owned by the framework, but the STATE of the control (rendering) is within the widget,
            //we save the state of the RENDERING field, not the control

            string cfg = GetConfiguration();
            // cfg is whatever the client editor left in the hidden field, or an empty string when
            // the control or its value is missing.
            LocationFieldConfiguration fieldConfiguration = JsonSerializer.Deserialize<LocationFieldConfiguration>(cfg);
            
            //we don't allow "None","None" in this mode as in this mode, user must have stored the location
            if (fieldConfiguration != null && fieldConfiguration.CoordinateFieldsMapping != null)
            {
                // "-None-" is compared as the unset column choice. If either coordinate is unset,
                // the save is rejected.
                if (fieldConfiguration.CoordinateFieldsMapping.XCoordinateFieldName == "-None-" ||
                    fieldConfiguration.CoordinateFieldsMapping.YCoordinateFieldName == "-None-")
                {
                    SPUtility.TransferToErrorPage(
                        Strings.LocationOnMapXYSelectionValidationFailed);
                }
            }

            // The configuration is stored only when the JSON is non-empty and names a shape or
            // coordinate mapping. For example, a configuration with both mappings null leaves the
            // field's previous attribute unchanged.
            if (!string.IsNullOrEmpty(cfg))
            {
                if (fieldConfiguration.ShapeFieldMapping != null || fieldConfiguration.CoordinateFieldsMapping != null)
                {
                    locField.SetConfiguration(cfg);
                }

            }

        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Runs only on the initial request. A postback already carries the client-edited
            // hidden values, and initializing again would overwrite them.
            if (!this.Page.IsPostBack && !this.Page.IsCallback)
                initializeEmfComponent();
        }

        /// <summary>
        /// Whether the field was created from a site column.
        /// </summary>
        private bool isCreatedFromSiteColumn()
        {
            
            // With no field set there is no source set to inspect, so the column counts as not
            // created from a site column.
            if (locField != null)
            {
                //for lack of API, resort to looking at the source set to see if it contains our web id
                return locField.SourceId.Contains(locField.ParentList.ParentWeb.ID.ToString());
            }

            return false;
        }
        
        /// <summary>
        /// Intialize the html/js for the client edit control to be embedded.
        /// </summary>
        private void initializeEmfComponent()
        {
            // Locale name, for example "en-US", passed to the hosted page as SPLanguage.
            string lcid = SPContext.Current.Web.Locale.Name;

            string webUrl = SPContext.Current.Web.Url;
            string rootWebUrl = SPContext.Current.Site.RootWeb.Url;

            SPList configurationList =
                SPContext.Current.Site.RootWeb.Lists[ListConstants.ConfigurationSettingList];

            // These pairs become the hosted page's query string. The two client IDs let the page's
            // script find the hidden fields and read or write them.
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            queryParams.Add("EsriMapsWebRoot", ListConstants.EsriMapsWebRootPath);
            queryParams.Add("HiddenLocationFieldConfigurationClientId", hdnLocationFieldConfiguration.ClientID);
            queryParams.Add("HiddenListFieldsClientId", hdnListFieldsHiddenField.ClientID);
            queryParams.Add("InitScriptPath", "LocationFieldEditInit.js");
            queryParams.Add("SPLanguage", lcid);




            // Fields offered to the user. uniqueTitles keeps one entry per display title: the
            // first accepted field with a given title wins, and later fields with the same title
            // are skipped.
            List<FieldInfo> selectableFields = new List<FieldInfo>();
            List<string> uniqueTitles = new List<string>();
            // Reused across iterations. It is set each time a field is accepted, so it never
            // carries over a stale value into an added entry.
            FieldType textFieldType = FieldType.Text;

            bool use;

            // Fields come from the current list when there is one. Without a list, a fixed set of
            // seven names is offered instead.
            if (SPContext.Current.List != null)
            {
                if (isCreatedFromSiteColumn())
                    queryParams.Add("fromSiteColumn", "1");

                foreach (SPField field in SPContext.Current.List.Fields)
                {
                    use = false;

                    // Hidden fields, the listed system and non-coordinate types, and titles
                    // already taken are filtered out here.
                    if (!field.Hidden && field.Type != SPFieldType.Invalid
                        && field.Type != SPFieldType.WorkflowEventType
                        && field.Type != SPFieldType.WorkflowStatus
                        && field.Type != SPFieldType.ThreadIndex
                        && field.Type != SPFieldType.PageSeparator
                        && field.Type != SPFieldType.Recurrence
                        && field.Type != SPFieldType.AllDayEvent
                        && field.Type != SPFieldType.Attachments
                        && field.Type != SPFieldType.DateTime
                        && field.Type != SPFieldType.Error
                        && field.Type != SPFieldType.User
                        && !uniqueTitles.Contains(field.Title))
                    {
                        // Of the fields that pass the filter, only Number fields (offered as
                        // Integer) and plain, non-rich Note fields (offered as Text) are used. A
                        // single-line Text field, for example, passes the filter but leaves use
                        // false and is not added.
                        if (field.Type == SPFieldType.Number)
                        {
                            textFieldType = FieldType.Integer;
                            use = true;
                        }
                        else if (field.Type == SPFieldType.Note)
                        {

                            SPFieldMultiLineText noteField = field as SPFieldMultiLineText;

                            if (noteField != null && !noteField.RichText)
                            {
                                textFieldType = FieldType.Text;
                                use = true;
                            }

                            
                        }

                        if (use)
                        {
                            selectableFields.Add(
                                new FieldInfo()
                                {
                                    DisplayName = field.Title,
                                    Name = field.InternalName,
                                    FieldType = textFieldType

                                });

                            // A title is recorded only when the field is added, so a skipped field
                            // does not block a later field that has the same title.
                            uniqueTitles.Add(field.Title);
                        }



                    }
                }
            }
            else
            {
                // The order of the Insert(0, …) calls does not matter because the list is sorted
                // before it is serialized.
                selectableFields.Insert(0,
                                new FieldInfo()
                                {
                                    DisplayName = "ShapeX",
                                    Name = "ShapeX",
                                    FieldType = FieldType.Integer

                                });

                selectableFields.Insert(0,
                                new FieldInfo()
                                {
                                    DisplayName = "ShapeY",
                                    Name = "ShapeY",
                                    FieldType = FieldType.Integer

                                });

                selectableFields.Insert(0,
                                new FieldInfo()
                                {
                                    DisplayName = "X",
                                    Name = "X",
                                    FieldType = FieldType.Integer

                                });

                selectableFields.Insert(0,
                                new FieldInfo()
                                {
                                    DisplayName = "Y",
                                    Name = "Y",
                                    FieldType = FieldType.Integer

                                });

                selectableFields.Insert(0,
                    new FieldInfo()
                    {
                        DisplayName = "Latitude",
                        Name = "Latitude",
                        FieldType = FieldType.Integer

                    });

                selectableFields.Insert(0,
                    new FieldInfo()
                    {
                        DisplayName = "Longitude",
                        Name = "Longitude",
                        FieldType = FieldType.Integer

                    });

                selectableFields.Insert(0,
                                new FieldInfo()
                                {
                                    DisplayName = "Shape",
                                    Name = "Shape",
                                    FieldType = FieldType.Text

                                });

            }


            //do this ONCE and pass around
            selectableFields.Sort(CompareFieldInfo);
            // The list was just sorted by display name with the culture-sensitive String.Compare,
            // and that order is what the client receives.
            hdnListFieldsHiddenField.Value = JsonSerializer.Serialize<List<FieldInfo>>(selectableFields);

            {
                // Uses the field's stored configuration when it is a string attribute. When there
                // is no field, no attribute, or a non-string value, a new default configuration is
                // used, so the client always gets an object.
                LocationFieldConfiguration fieldConfiguration = null;
                string queryString = string.Empty;
                {

                    object cfg;
                    if (locField != null)
                    {
                        cfg = locField.GetFieldAttribute("LocationFieldConfiguration");

                        if (cfg != null && cfg is String)
                        {
                            fieldConfiguration = JsonSerializer.Deserialize<LocationFieldConfiguration>((string)cfg);
                        }
                    }

                    if (fieldConfiguration == null)
                        fieldConfiguration = new LocationFieldConfiguration();

                    
                    //do this ONCE and pass around
                    hdnLocationFieldConfiguration.Value = JsonSerializer.Serialize<LocationFieldConfiguration>(fieldConfiguration);
                }
            }

            // An empty hive prefix selects "SP2010", and any other value selects "SP2013", passed
            // as spServerVersion.
            if (String.IsNullOrEmpty(SharepointUtils.GetHivePrefix()))
            {
                queryParams.Add("spServerVersion", "SP2010");
            }
            else
            {
                queryParams.Add("spServerVersion", "SP2013");
            }

            
            // Setting src makes the browser load the client editor, which then reads the hidden
            // fields named in the query string.
            this.locationOnMapWidgetEditHost.Attributes["src"] = SharepointUtils.GetFullHostedPageUrl(queryParams);

 
        }

        /// <summary>
        /// Orders entries by DisplayName with the culture-sensitive String.Compare. A null left
        /// entry sorts before a non-null one.
        /// </summary>
        private static int CompareFieldInfo(FieldInfo left, FieldInfo right)
        {
            if (left == null)
            {
                if (right == null)
                {
                    return 0;
                }

                return -1;
            }
            
            if (right == null)
                return 0;

            return System.String.Compare(left.DisplayName, right.DisplayName);
        }


        /// <summary>
        /// Never returns null, so the caller can test for an empty string without a null check.
        /// </summary>
        private string GetConfiguration()
        {
            if (hdnLocationFieldConfiguration != null)
                return hdnLocationFieldConfiguration.Value ?? string.Empty;

            return string.Empty;
        }
    }
}
