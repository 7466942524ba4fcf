/*
 * Hosts a Silverlight wizard that configures a geocoding workflow association on a SharePoint
 * list, list content type, site content type or web, and then saves that association. On each
 * request, Page_Load restores the association parameters, which are parsed from the query string
 * on the first request and kept in ViewState. It then sends the configuration-list settings, the
 * list's usable fields and the current location-field configuration to the wizard as JSON
 * initialization data. The wizard's results come back in two hidden fields. Ok_Click reads them,
 * ensures the location custom field and shape columns exist, saves the configuration, replaces any
 * existing association with a new one, optionally starts the workflow on every list item on a pool
 * thread, and redirects to the workflow settings page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;
using System.Security.Permissions;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Globalization;
using System.Threading;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using ESRI.ArcGIS.Mapping.Core;
using Resources = ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages
{
    public class GeocodeWorkflowAssociationForm : LayoutsPageBase
    {
        /// <summary>
        /// Display name and internal name of the placeholder entry placed at the top of the field
        /// list sent to the wizard.
        /// </summary>
        private const string NONE = "-None-";
        /// <summary>
        /// Upper bound on the numbered name variants CreateList tries before it gives up.
        /// </summary>
        private const int CreateListTryCount = 100;
        /// <summary>
        /// Shared by every method on the page. Page_Load fills it before any click handler runs,
        /// and Ok_Click changes its AssociationGuid and the task and history list GUIDs while it
        /// saves.
        /// </summary>
        private AssociationParams associationParams;

        /// <summary>
        /// Server controls declared in the page markup. The client IDs of the hidden fields and
        /// buttons are passed to the Silverlight host, and Ok_Click reads the values posted back in
        /// the hidden fields.
        /// </summary>
        protected global::ESRI.ArcGIS.Mapping.SharePoint.ServerControls.SilverlightControlHost SilverlightControlHost;
        protected Button btnOk;
        protected Button btnCancel;
        protected HiddenField hdnAssociationData;
        protected HiddenField hdnLocationFieldConfiguration;

        /// <summary>
        /// Used as the descriptions of task and history lists created by CreateList.
        /// </summary>
        private string historyListDescription = "Custom History List";
        private string taskListDescription = "Custom Task List";
        /// <summary>
        /// Format for the exception CreateList throws; {0} receives the requested base name, not
        /// the last numbered variant tried.
        /// </summary>
        private string listCreationFailed = "Failed to create list {0} as a list with same name already exists";

        /// <summary>
        /// Runs on postbacks too, before Ok_Click or Cancel_Click. The parameters and the wizard's
        /// initialization data are therefore rebuilt on every request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            InitializeParams();
            initializeSilverlightComponent();
        }

        private void initializeSilverlightComponent()
        {
            // The XAP path is built under the current web's _layouts folder, using the hive prefix
            // returned by SharepointUtils.
            SilverlightControlHost.Source = SPContext.Current.Web.Url + @"/_layouts/" + SharepointUtils.GetHivePrefix() + @"ESRI.ArcGIS.Mapping.SharePoint/xap/ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard.xap";

            var siteUrl = SPContext.Current.Web.Url;
            var rootSiteUrl = SPContext.Current.Site.RootWeb.Url;
            var rootWeb = SPContext.Current.Site.RootWeb;

            string agsConn = null;
            string agsProxy = null;

            #region Read ArcGISConfiguration List

            try
            {
                // First throws when no item has the expected title, and a missing list also
                // throws. The empty catch then leaves agsConn, agsProxy or both null, and the page
                // still loads.
                var arcGISConfigurationList = SPContext.Current.Site.RootWeb.Lists[ListConstants.ConfigurationSettingList];
                var arcGISConnItem = arcGISConfigurationList.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "ArcGISConnection"));
                // The ?? fallback turns a missing value into an empty string, but a non-string
                // value still becomes null through the as cast.
                agsConn = (arcGISConnItem[ListConstants.ConfigurationSettingList_Value] ?? "") as string;
                arcGISConnItem = arcGISConfigurationList.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "ArcGISProxy"));
                agsProxy = (arcGISConnItem[ListConstants.ConfigurationSettingList_Value] ?? "") as string;
            }
            catch { }

            #endregion

            // Bundles the available locators and the connection and proxy values into one object,
            // which is serialized as the wizard's ConfigurationStore entry.
            ConfigurationStore storeConfig = new ConfigurationStore
            {
                Locators = LocatorsConfigListHelper.GetAvailableLocators(rootWeb),
                ArcGISConnection = agsConn,
                ArcGISProxy = agsProxy
            };

            SilverlightControlHost.InitializationData.Add("SiteUrl", siteUrl);
            SilverlightControlHost.InitializationData.Add("RootSiteUrl", rootSiteUrl);
            SilverlightControlHost.InitializationData.Add("SiteName", SPContext.Current.Web.Title);
            SilverlightControlHost.InitializationData.Add("SharePointServerVersion", SharepointUtils.GetInstalledSharePointVersion().ToString());
            SilverlightControlHost.InitializationData.Add("StartupConfigurationStoreFileUrl", ListHelperUtility.GetFilePath(ListConstants.LOCATE_WORKFLOW_CONFIGURATION_NAME, "Esri Maps Configuration Files"));
            // Passes the hidden fields' rendered ClientIDs so the client side can find them. Their
            // posted values are what GetAssociationData and GetConfiguration read on OK.
            SilverlightControlHost.InitializationData.Add("HiddenFieldClientID", hdnAssociationData.ClientID);
            SilverlightControlHost.InitializationData.Add("HiddenLocationFieldConfigurationsFieldClientID", hdnLocationFieldConfiguration.ClientID);
            SilverlightControlHost.InitializationData.Add("OkButtonClientID", btnOk.ClientID); 
            SilverlightControlHost.InitializationData.Add("CancelButtonClientID", btnCancel.ClientID); 

            SilverlightControlHost.InitializationData.Add("ConfigurationStore", JsonSerializer.Serialize(storeConfig));

            // The LoggedInUser key is added only when a user entity is returned, so the wizard can
            // receive initialization data without it.
            var loggedinUser = SharepointUtils.GetLoggedInUserEntity();
            if (loggedinUser != null)
            {
                SilverlightControlHost.InitializationData.Add("LoggedInUser", JsonSerializer.Serialize(loggedinUser));
            }

            //Fields
            List<FieldInfo> allFields = new List<FieldInfo>();
            List<string> allFieldNames = new List<string>();
            // Builds the field choices offered in the wizard from the current list. Hidden fields,
            // the excluded types and any field whose display title was already taken are skipped.
            // For two fields titled "City", only the first one enumerated is listed.
            foreach (SPField field in SPContext.Current.List.Fields)
            {
                if (!field.Hidden &&
                    field.Type != SPFieldType.Invalid &&
                    field.Type != SPFieldType.WorkflowEventType &&
                    field.Type != SPFieldType.WorkflowStatus &&
                    field.Type != SPFieldType.ThreadIndex &&
                    field.Type != SPFieldType.PageSeparator &&
                    field.Type != SPFieldType.Recurrence &&
                    field.Type != SPFieldType.AllDayEvent &&
                    field.Type != SPFieldType.Attachments &&
                    field.Type != SPFieldType.DateTime &&
                    field.Type != SPFieldType.Error &&
                    field.Type != SPFieldType.User &&
                    !allFieldNames.Contains(field.Title))
                {
                    allFields.Add(new FieldInfo
                    {
                        DisplayName = field.Title,
                        Name = field.InternalName
                    });
                    allFieldNames.Add(field.Title);
                }
            }

            //Sorting fields
            allFields.Sort(CompareFieldInfo);

            //Insert an option for "None"
            allFields.Insert(0, new FieldInfo { DisplayName = NONE, Name = NONE});

            SilverlightControlHost.InitializationData.Add("Fields", JsonSerializer.Serialize(allFields));

            //Location On Map Field
            LocationFieldConfiguration locationFieldConfig = null;
            // The existing location field, if the list has one, supplies the configuration the
            // wizard starts from. Without one, an empty LocationFieldConfiguration is sent
            // instead.
            var locationField = SharepointUtils.GetFirstFieldOfTypeName(SPContext.Current.List, "ESRI.ArcGIS.Mapping.SharePoint.Location") as LocationOnMapCustomField;
            if (locationField != null)
            {
                locationFieldConfig = locationField.LocationFieldConfiguration;
            }

            // A non-empty AssociationGuid means an existing association is being edited, so its
            // stored data is sent to the wizard.
            if (associationParams.AssociationGuid != Guid.Empty)
            {
                SPWorkflowAssociation assoc = GetAssociations()[associationParams.AssociationGuid];
                if (assoc != null && !string.IsNullOrEmpty(assoc.AssociationData))
                {
                    SilverlightControlHost.InitializationData.Add("GeocodeWorkflowAssociationData", assoc.AssociationData);

                    // The hidden field is seeded only on the first request. On a postback, it
                    // keeps the value the client posted, and Ok_Click saves that value.
                    if (!Page.IsPostBack)
                    {
                        hdnAssociationData.Value = assoc.AssociationData;
                    }
                }
            }
            else
            {
                // For a new association, the wizard gets default association data. The location
                // configuration's auto-start-on-update option is copied from the AutoStartChange
                // query flag.
                var asssociationData = new GeocodeWorkflowAssociationData();
                if (locationFieldConfig != null)
                    locationFieldConfig.WorkflowOptions.AutoStartOnUpdate = associationParams.AutoStartChange;

                SilverlightControlHost.InitializationData.Add("GeocodeWorkflowAssociationData", JsonSerializer.Serialize(asssociationData));
            }

            string locationFieldConfigStr = string.Empty;
            if (locationFieldConfig != null)
            {
                locationFieldConfigStr = JsonSerializer.Serialize(locationFieldConfig);                
            }
            else
            {
                locationFieldConfigStr = JsonSerializer.Serialize(new LocationFieldConfiguration());
            }

            SilverlightControlHost.InitializationData.Add("LocationFieldConfiguration", locationFieldConfigStr);           
        }

        /// <summary>
        /// Orders FieldInfo entries by DisplayName with a culture-sensitive comparison. Every entry
        /// this page adds is created with new, so the null branches do not affect the sort above.
        /// </summary>
        private static int CompareFieldInfo(FieldInfo left, FieldInfo right)
        {
            if (left == null)
            {
                if (right != null)
                {
                    return -1;
                }

                return 0;
            }

            if (right == null)
            {
                return 0;
            }

            return String.Compare(left.DisplayName, right.DisplayName);
        }

        private void ResetLocationOnMapCustomFieldValue(SPListItem listItem, SPField locationField)
        {
            try
            {
                if (listItem != null && locationField != null &&
                    listItem.Fields != null && listItem.Fields.Contains(locationField.Id))
                {
                    listItem[locationField.Id] = null;
                    listItem.Update();
                }
            }
            catch
            { 
            }
        }

        private string GetAssociationData()
        {
            // The posted value written by the wizard. PopulateAssociationParams stores it
            // unchanged as the association data.
            return hdnAssociationData.Value ?? String.Empty;
        }

        private string GetConfiguration()
        {
            return hdnLocationFieldConfiguration.Value ?? String.Empty;
        }

        protected void Ok_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty configuration, or a missing list context, skips every step inside the
                // if, and the page still redirects to the settings page.
                string strLocationFieldConfig = GetConfiguration();

                //convert to a LocationFieldConfiguration
                if (!string.IsNullOrEmpty(strLocationFieldConfig) && SPContext.Current != null && SPContext.Current.List != null)
                {
                    LocationFieldConfiguration locationFieldConfig = JsonSerializer.Deserialize<LocationFieldConfiguration>(strLocationFieldConfig);
                    // A null result and an unconfigured address mapping both throw. The outer
                    // catch turns the message into the error page.
                    if(locationFieldConfig == null)
                    {
                        throw new Exception(Resources.Strings.InvalidLocationFieldConfiguration);
                    }
                    
                    //Validate address mapping is configured
                    if(locationFieldConfig.AddressFieldsMapping == null || !locationFieldConfig.AddressFieldsMapping.IsConfigured)
                    {
                        throw new Exception(Resources.Strings.AddressMappingNotConfigured);
                    }

                    // Copies the geometry service URL from the configuration list into the
                    // configuration before it is serialized onto the field.
                    SetGeometryServiceUrl(locationFieldConfig);

                    // Records whether the location field existed before this click. Only a field
                    // that existed is deleted and re-added further down.
                    bool lookupFieldExists = true;

                        var locationField = SharepointUtils.GetFirstFieldOfTypeName(SPContext.Current.List, "ESRI.ArcGIS.Mapping.SharePoint.Location") as LocationOnMapCustomField;

                    //Insert a location (custom field) field if it is not already in the list
                    if (locationField == null)
                    {
                        lookupFieldExists = false;

                        try
                        {
                            // If creation fails, the error is passed on to the error page, as in
                            // the J form, instead of skipping the field configuration steps.
                            locationField = SPContext.Current.List.Fields.CreateNewField("ESRI.ArcGIS.Mapping.SharePoint.Location", ListConstants.LocationOnMapDisplayName) as LocationOnMapCustomField;

                            if (locationField != null)
                            {
                                SPContext.Current.List.Fields.Add(locationField);
                                SPContext.Current.List.Update();
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }

                    //Changes to location field should happen one by one, otherwise it'll throw overlap exception. SPBug#34370
                    locationField = SharepointUtils.GetFirstFieldOfTypeName(SPContext.Current.List, "ESRI.ArcGIS.Mapping.SharePoint.Location") as LocationOnMapCustomField;
                    if (locationField != null)
                    {
                        // With place-name lookup, the location is stored in a single shape column.
                        // Without it, the location goes into X and Y coordinate columns. Only one
                        // mapping is kept; the other is set to null, and missing column names
                        // default to "Shape" or to "ShapeX" and "ShapeY".
                        if (locationFieldConfig.PlaceNameLookupInfo != null)
                        {
                            if (locationFieldConfig.ShapeFieldMapping == null)
                            {
                                locationFieldConfig.ShapeFieldMapping = new ShapeFieldMapping
                                {
                                    ShapeFieldName = "Shape"
                                };                                
                            }                            
                            
                            locationFieldConfig.CoordinateFieldsMapping = null;
                            SharepointUtils.CreateShapeColumnIfNotExists(SPContext.Current.List);
                        }
                        else
                        {
                            if (locationFieldConfig.CoordinateFieldsMapping == null)
                            {
                                locationFieldConfig.CoordinateFieldsMapping = new CoordinateFieldsMapping
                                {
                                    XCoordinateFieldName = "ShapeX",
                                    YCoordinateFieldName = "ShapeY"
                                };
                            }
                            locationFieldConfig.ShapeFieldMapping = null;
                            // The configuration is passed by ref, so the helper can change it
                            // before it is serialized onto the field.
                            SharepointUtils.CreateShapeColumnsForList(SPContext.Current.List, ref locationFieldConfig);
                        }
                        // SetConfiguration only stages the JSON; Update persists it to the list's
                        // field.
                        locationField.SetConfiguration(JsonSerializer.Serialize(locationFieldConfig));
                        locationField.Update();
                    }

                    SPWorkflowAssociation association = null;

                    // Removes any edited association and clears the GUID. The Associate methods
                    // then take their creation branch, so the saved association is new and has a
                    // new Id.
                    if (associationParams.AssociationGuid != Guid.Empty)
                    {
                        //Remove Existing Association
                        GetAssociations().Remove(associationParams.AssociationGuid);
                        associationParams.AssociationGuid = new Guid();
                    }

                    if (lookupFieldExists && locationField != null)
                    {                        
                        //if the lookup field already exists, we need to remove it and rebuild it to trigger field-to-field indexing with new settings
                        string schema = locationField.SchemaXml;
                        SPList list = SPContext.Current.List;
                        list.Fields.Delete(locationField.InternalName);
                        list.Update();
                        list.Fields.AddFieldAsXml(schema);
                        list.Update();
                    }

                    // Creates the task and history lists if needed and then the association. Only
                    // list associations come back non-null from this call, so only they can start
                    // the on-finish run below.
                    association = associateWorkflow();

                    if (association != null)
                    {
                        var assocData = association.AssociationData;

                        if (!string.IsNullOrEmpty(assocData))
                        {
                            var list = SPContext.Current.List;

                            GeocodeWorkflowAssociationData assocDataObj = null;
                            // The association data is the JSON posted by the wizard. Its
                            // InitiateWorkflowOnFinish flag decides whether every existing item
                            // gets a workflow run.
                            assocDataObj = JsonSerializer.Deserialize<GeocodeWorkflowAssociationData>(assocData);
                            if (assocDataObj != null && assocDataObj.InitiateWorkflowOnFinish == true)
                            {
                                // The order is association ID, site ID, web ID, list ID, content type ID, user token.
                                // RunWorkflowOnListItems reads the array by these indexes, so both
                                // places must change together.
                                object[] state = new object[] { association.Id, SPContext.Current.Site.ID, SPContext.Current.Web.ID, list != null ? list.ID : Guid.Empty, associationParams.ContentTypeId, SPContext.Current.Web.CurrentUser.UserToken };

                                // Starting workflows on every item runs on a pool thread, so the
                                // page can redirect without waiting for it. Any failure there is
                                // traced and never reaches the error page.
                                ThreadPool.QueueUserWorkItem(new WaitCallback(RunWorkflowOnListItems), state);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including a failed field creation, is
                // reported through the error page with its message.
                SPUtility.TransferToErrorPage(ex.Message);
            }

            // Returns to the workflow settings page, keeping the incoming query string.
            SPUtility.Redirect("WrkSetng.aspx", SPRedirectFlags.UseSource | SPRedirectFlags.Static, Context, Page.ClientQueryString);
        }

        private void SetGeometryServiceUrl(LocationFieldConfiguration conf)
        {
            try
            {
                // Reads the configuration list from the web returned by SPCoreUtility for the
                // current site, not from SPContext.Current.Web.
                var webToWorkOn = SPCoreUtility.GetSPWebNoDisposeRequired(SPContext.Current.Site);
                if (webToWorkOn != null && webToWorkOn.Lists != null)
                {
                    var configList = webToWorkOn.Lists.TryGetList(ListConstants.ConfigurationSettingList);
                    SPListItemCollection listItems = configList != null ? configList.Items : null;
                    // The URL is read from the GeometryService item's value field. If the list or the item
                    // is missing, or parsing fails, the configuration keeps whatever URL it
                    // already had.
                    if (configList != null && listItems != null && configList.Fields.ContainsField(ListConstants.ConfigurationSettingList_Value) && listItems.Count > 0)
                    {
                        // First throws if no item is titled "GeometryService". The empty catch
                        // below swallows that, and the URL is left unchanged.
                        var item = listItems.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "GeometryService"));
                        // SPFieldUrlValue parses the stored text in SharePoint's URL field format,
                        // so only its Url part is assigned.
                        var urlValue = new SPFieldUrlValue(item[ListConstants.ConfigurationSettingList_Value] as string);
                        if (urlValue != null)
                        {
                            conf.GeometryServiceUrl = urlValue.Url;
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Starts the association on every item in the list, passing the association's own data as
        /// initiation data. An item that throws is traced and the next one is started.
        /// </summary>
        private void RunWorkflowOnListItems(object workflowInfo)
        {
            try
            {
                // The indexes match the state array built in Ok_Click: 0 association, 1 site, 2
                // web, 3 list, 4 content type, 5 user token.
                object[] stateInfo = workflowInfo as object[];
                Guid associationId = (Guid)stateInfo[0];
                Guid siteId = (Guid)stateInfo[1];
                Guid webId = (Guid)stateInfo[2];
                Guid listId = (Guid)stateInfo[3];
                SPContentTypeId contentTypeId = (SPContentTypeId)stateInfo[4];
                SPUserToken userToken = stateInfo[5] as SPUserToken;

                // The site and web are reopened from IDs under the saved user token, not taken
                // from the page. Both are disposed by the using blocks when the loop ends.
                using (SPSite site = new SPSite(siteId, userToken))
                using (SPWeb web = site.OpenWeb(webId))
                {
                    SPList list = web.Lists[listId];
                    // The association is looked up on the list first and then on the list content
                    // type given by the saved content type ID.
                    SPWorkflowAssociation association = list.WorkflowAssociations[associationId] ?? list.ContentTypes[contentTypeId].WorkflowAssociations[associationId];
                    SPWorkflowManager manager = site.WorkflowManager;

                    SPListItemCollection items = list.Items;

                    foreach (SPListItem item in items)
                    {
                        try
                        {
                            // Each item gets the association's own data as its initiation data. A
                            // failure on one item is traced and does not stop the rest.
                            manager.StartWorkflow(item, association, association.AssociationData, true);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError("Failed to start workflow on list item {0}: {1}", item.ID, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures in setup, such as a bad state array or a missing site, web or
                // list, so that no exception leaves the pool thread.
                System.Diagnostics.Trace.TraceError("Failed to start workflows on list items: {0}", ex);
            }
        }

        /// <summary>
        /// The associations that hold one of this association's type: the list's, the list content type's,
        /// the site content type's or the web's.
        /// </summary>
        private SPWorkflowAssociationCollection GetAssociations()
        {
            // Used both to read an existing association's data in Page_Load and to remove it in
            // Ok_Click. The collection chosen follows AssociationType.
            switch (associationParams.AssociationType)
            {
                case WorkflowAssociationType.ListAssociation:
                    return Web.Lists[associationParams.TargetListGuid].WorkflowAssociations;
                case WorkflowAssociationType.ListContentTypeAssociation:
                    return Web.Lists[associationParams.TargetListGuid].ContentTypes[associationParams.ContentTypeId].WorkflowAssociations;
                case WorkflowAssociationType.SiteContentTypeAssociation:
                    return Web.ContentTypes[associationParams.ContentTypeId].WorkflowAssociations;
                // WebAssociation falls through to the default and uses the web's own association
                // collection.
                default:
                    return Web.WorkflowAssociations;
            }
        }

        private SPWorkflowAssociation associateWorkflow()
        {
            // The task and history lists must exist first, because the Associate methods look them
            // up in Web.Lists by the GUIDs these calls fill in.
            CreateTaskList();
            CreateHistoryList();

            return HandleAssociateWorkflow();
        }

        protected void Cancel_Click(object sender, EventArgs e)
        {
            // Leaves without saving anything, with the same redirect target and flags as Ok_Click.
            SPUtility.Redirect("WrkSetng.aspx", SPRedirectFlags.UseSource | SPRedirectFlags.Static, Context, Page.ClientQueryString);
        }

        private void InitializeParams()
        {
            // Only the first request parses the query string. Later postbacks restore the struct
            // saved in ViewState, so they do not depend on the form repeating those parameters.
            if (this.ViewState["associationParams"] == null)
            {
                InitializeAssociationParams();
                this.ViewState["associationParams"] = this.associationParams;
            }
            else
            {
                this.associationParams = (AssociationParams)this.ViewState["associationParams"];
            }
        }

        private void InitializeAssociationParams()
        {
            this.associationParams = new AssociationParams();

            // Request.Params merges the query string and form values. The checkbox flags count as
            // true only for "ON", in any case. LockItem is true only when AllowEdits is "FALSE",
            // and ContentTypePushDown is true only when UpdateLists is "TRUE".
            this.associationParams.AssociationName = Request.Params["WorkflowName"];
            this.associationParams.BaseTemplate = Request.Params["WorkflowDefinition"];

            this.associationParams.AutoStartCreate = string.Equals(Request.Params["AutoStartCreate"], "ON", StringComparison.OrdinalIgnoreCase);
            this.associationParams.AutoStartChange = string.Equals(Request.Params["AutoStartChange"], "ON", StringComparison.OrdinalIgnoreCase);
            this.associationParams.AllowManual = string.Equals(Request.Params["AllowManual"], "ON", StringComparison.OrdinalIgnoreCase);
            
            this.associationParams.RequireManagedListPermisions = string.Equals(Request.Params["ManualPermManageListRequired"], "ON", StringComparison.OrdinalIgnoreCase);
            this.associationParams.SetDefaultApprovalWorkflow = string.Equals(Request.Params["SetDefault"], "ON", StringComparison.OrdinalIgnoreCase);
            this.associationParams.LockItem = string.Equals(Request.Params["AllowEdits"], "FALSE", StringComparison.OrdinalIgnoreCase);
            this.associationParams.ContentTypePushDown = string.Equals(Request.Params["UpdateLists"], "TRUE", StringComparison.OrdinalIgnoreCase);

            string association = Request.Params["GuidAssoc"];

            if (!String.IsNullOrEmpty(association))
            {
                // new Guid throws FormatException on a malformed GuidAssoc value, and nothing here
                // catches it.
                this.associationParams.AssociationGuid = new Guid(association);
            }

            InitializeAssociationTypeParams();
            InitializeTaskListParams();
            InitializeHistoryListParams();
        }

        private void InitializeAssociationTypeParams()
        {
            // Reads only the query string. A content type ID decides between the two content-type
            // kinds, a list alone gives a list association, and neither gives a web association.
            string list = Request.QueryString["List"];
            string contentType = Request.QueryString["ctype"];

            // For example, ctype plus List gives ListContentTypeAssociation with both IDs parsed,
            // while ctype alone gives SiteContentTypeAssociation with no target list.
            if (!string.IsNullOrEmpty(contentType))
            {
                if (!string.IsNullOrEmpty(list))
                {
                    this.associationParams.AssociationType = WorkflowAssociationType.ListContentTypeAssociation;
                    this.associationParams.TargetListGuid = new Guid(list);
                }
                else
                {
                    this.associationParams.AssociationType = WorkflowAssociationType.SiteContentTypeAssociation;
                }

                this.associationParams.ContentTypeId = new SPContentTypeId(contentType);
                return;
            }

            if (!string.IsNullOrEmpty(list))
            {
                this.associationParams.AssociationType = WorkflowAssociationType.ListAssociation;
                this.associationParams.TargetListGuid = new Guid(list);
                return;
            }

            this.associationParams.AssociationType = WorkflowAssociationType.WebAssociation;
        }

        private void InitializeTaskListParams()
        {
            string taskList = Request.Params["TaskList"];

            // Site content type associations keep the raw value as a list title. CreateTaskList
            // skips them, and AssociateSiteContentTypeWorkflow passes the title through.
            if (this.associationParams.AssociationType == WorkflowAssociationType.SiteContentTypeAssociation)
            {
                this.associationParams.TaskListName = taskList;
                return;
            }

            if (taskList != null)
            {
                // A leading "z" marks the name of a list to create. For example, "zWorkflow Tasks"
                // sets TaskListName to "Workflow Tasks" and leaves TaskListGuid empty, so
                // CreateTaskList creates it. Any other value must parse as an existing list's
                // GUID.
                if (taskList.StartsWith("z", StringComparison.Ordinal))
                {
                    this.associationParams.TaskListName = taskList.Substring(1);
                    return;
                }

                this.associationParams.TaskListGuid = new Guid(taskList);
            }
        }

        private void InitializeHistoryListParams()
        {
            string historyList = Request.Params["HistoryList"];

            if (this.associationParams.AssociationType == WorkflowAssociationType.SiteContentTypeAssociation)
            {
                this.associationParams.HistoryListName = historyList;
                return;
            }

            if (historyList != null)
            {
                // Same rule as the task list. For example, "zWorkflow History" gives the name
                // "Workflow History", while any other value is parsed as a GUID.
                if (historyList.StartsWith("z", StringComparison.Ordinal))
                {
                    this.associationParams.HistoryListName = historyList.Substring(1);
                    return;
                }

                this.associationParams.HistoryListGuid = new Guid(historyList);
            }
        }

        private void CreateTaskList()
        {
            // An empty GUID here means a "z" name was given or the TaskList parameter was absent.
            // The new list's GUID replaces the empty one for the Associate methods.
            if (this.associationParams.TaskListGuid == Guid.Empty && this.associationParams.AssociationType != WorkflowAssociationType.SiteContentTypeAssociation)
            {
                //Create only if doesnt already exists
                this.associationParams.TaskListGuid = CreateList(this.associationParams.TaskListName, this.taskListDescription, SPListTemplateType.Tasks);
            }
        }

        private void CreateHistoryList()
        {
            // Same rule as CreateTaskList, with the WorkflowHistory template and the history
            // description.
            if (this.associationParams.HistoryListGuid == Guid.Empty && this.associationParams.AssociationType != WorkflowAssociationType.SiteContentTypeAssociation)
            {
                //Create only if doesnt already exists
                this.associationParams.HistoryListGuid = CreateList(this.associationParams.HistoryListName, this.historyListDescription, SPListTemplateType.WorkflowHistory);
            }
        }

        /// <summary>
        /// Create list with specified parameters
        /// </summary>
        /// <param name="name">List name</param>
        /// <param name="description">List description</param>
        /// <param name="type">List template type</param>
        /// <returns>GUID of successfully created list</returns>
        private Guid CreateList(string name, string description, SPListTemplateType type)
        {
            string newListName = name;

            // Tries the plain name and then numbered variants. For example, if "Tasks" exists, i =
            // 0 switches to "Tasks0". If "Tasks0" is also taken, i = 1 switches to "Tasks1", and
            // the first free name is created. At most 101 names are tried: the plain name, then
            // "Tasks0" through "Tasks99".
            for (int i = 0; i <= CreateListTryCount; i++)
            {
                if (this.Web.Lists.TryGetList(newListName) != null)
                {
                    newListName = name + i.ToString(CultureInfo.InvariantCulture);
                    continue;
                }

                // Lists.Add returns the new list's GUID, which the caller stores in
                // associationParams.
                return this.Web.Lists.Add(newListName, description, type);
            }

            // Reached when the plain name and all 100 numbered variants are taken.
            throw new Exception(string.Format(CultureInfo.CurrentCulture, this.listCreationFailed, name));
        }

        /// <summary>
        /// Hadle collected information for workflow association
        /// </summary>
        /// <returns>SPWorkflowAssociation if association succeded</returns>
        private SPWorkflowAssociation HandleAssociateWorkflow()
        {
            SPWorkflowAssociation association = null;

            // Only the list case assigns the result. The web and content type cases save their
            // association but return null, so Ok_Click skips the start-on-finish step for them.
            switch (this.associationParams.AssociationType)
            {
                case WorkflowAssociationType.ListAssociation:
                    association = AssociateListWorkflow();
                    break;
                case WorkflowAssociationType.WebAssociation:
                    AssociateSiteWorkflow();
                    break;
                case WorkflowAssociationType.ListContentTypeAssociation:
                    AssociateListContentTypeWorkflow();
                    break;
                case WorkflowAssociationType.SiteContentTypeAssociation:
                    AssociateSiteContentTypeWorkflow();
                    break;
            }

            return association;
        }

        /// <summary>
        /// Associate site content type
        /// </summary>
        private void AssociateSiteContentTypeWorkflow()
        {
            // The existing-association branch indexes the collection by AssociationGuid. Ok_Click
            // clears that GUID before this runs, so the creation branch is the one taken from the
            // OK button.
            SPContentType contentType = this.Web.ContentTypes[this.associationParams.ContentTypeId];

            if (this.associationParams.AssociationGuid == Guid.Empty)
            {
#pragma warning disable 618
                // Site content type associations take task and history list titles, not list
                // objects. CreateTaskList and CreateHistoryList never create lists for this type.
                SPWorkflowAssociation contentTypeAssociation = SPWorkflowAssociation.CreateWebContentTypeAssociation(this.Web.WorkflowTemplates[new Guid(this.associationParams.BaseTemplate)], this.associationParams.AssociationName, this.associationParams.TaskListName, this.associationParams.HistoryListName);

                PopulateAssociationParams(contentTypeAssociation);
                contentType.WorkflowAssociations.Add(contentTypeAssociation);
#pragma warning restore 618
            }
            else
            {
                SPWorkflowAssociation contentTypeAssociation = contentType.WorkflowAssociations[this.associationParams.AssociationGuid];

                contentTypeAssociation.TaskListTitle = this.associationParams.TaskListName;
                contentTypeAssociation.HistoryListTitle = this.associationParams.HistoryListName;

                PopulateAssociationParams(contentTypeAssociation);

                contentType.WorkflowAssociations.Update(contentTypeAssociation);
            }

            // When UpdateLists was "TRUE", the association is pushed to content types that inherit
            // from this one.
            if (this.associationParams.ContentTypePushDown)
            {
#pragma warning disable 618
                contentType.UpdateWorkflowAssociationsOnChildren(false);
#pragma warning restore 618
            }
        }

        /// <summary>
        /// Associate list content type
        /// </summary>
        private void AssociateListContentTypeWorkflow()
        {
            // The list content type is resolved from both the target list GUID and the content
            // type ID parsed from the query string.
            SPContentType contentType = this.Web.Lists[this.associationParams.TargetListGuid].ContentTypes[this.associationParams.ContentTypeId];

            if (this.associationParams.AssociationGuid == Guid.Empty)
            {
#pragma warning disable 618
                // The task and history lists are looked up by the GUIDs set from the query string
                // or by CreateTaskList and CreateHistoryList.
                SPWorkflowAssociation contentTypeAssociation = SPWorkflowAssociation.CreateListContentTypeAssociation(this.Web.WorkflowTemplates[new Guid(this.associationParams.BaseTemplate)], this.associationParams.AssociationName, this.Web.Lists[this.associationParams.TaskListGuid], this.Web.Lists[this.associationParams.HistoryListGuid]);

                PopulateAssociationParams(contentTypeAssociation);
                contentType.WorkflowAssociations.Add(contentTypeAssociation);
#pragma warning restore 618
            }
            else
            {
                SPWorkflowAssociation contentTypeAssociation = contentType.WorkflowAssociations[this.associationParams.AssociationGuid];

                //We call this method because internal flag will be updated
                contentTypeAssociation.SetTaskList(this.Web.Lists[this.associationParams.TaskListGuid]);
                contentTypeAssociation.SetHistoryList(this.Web.Lists[this.associationParams.HistoryListGuid]);

                PopulateAssociationParams(contentTypeAssociation);

                contentType.WorkflowAssociations.Update(contentTypeAssociation);
            }

            if (this.associationParams.ContentTypePushDown)
            {
#pragma warning disable 618
                contentType.UpdateWorkflowAssociationsOnChildren(false);
#pragma warning restore 618
            }
        }

        /// <summary>
        /// Associate list workflow
        /// </summary>
        /// <returns>SPWorkflowAssociation if succeeded</returns>
        private SPWorkflowAssociation AssociateListWorkflow()
        {
            // The target list comes from the List query parameter. New associations are added to
            // its collection, and edited ones are updated in place.
            SPList targetList = this.Web.Lists[this.associationParams.TargetListGuid];

            SPWorkflowAssociation association;

            if (this.associationParams.AssociationGuid == Guid.Empty)
            {
#pragma warning disable 618
                association = SPWorkflowAssociation.CreateListAssociation(this.Web.WorkflowTemplates[new Guid(this.associationParams.BaseTemplate)], this.associationParams.AssociationName, this.Web.Lists[this.associationParams.TaskListGuid], this.Web.Lists[this.associationParams.HistoryListGuid]);

                PopulateAssociationParams(association);
                targetList.WorkflowAssociations.Add(association);
#pragma warning restore 618
            }
            else
            {
                association = targetList.WorkflowAssociations[this.associationParams.AssociationGuid];

                //We call this method because internal flag will be updated
                association.SetTaskList(this.Web.Lists[this.associationParams.TaskListGuid]);
                association.SetHistoryList(this.Web.Lists[this.associationParams.HistoryListGuid]);

                PopulateAssociationParams(association);
                targetList.WorkflowAssociations.Update(association);
            }

            // Runs for both new and edited list associations, after the association is in the
            // collection and has its Id.
            SetDefaultContentApprovalWorkflow(targetList, association);

            return association;
        }

        /// <summary>
        /// Set item as default content approval workflow
        /// </summary>
        /// <param name="targetList">List to set value on</param>
        /// <param name="association">Workflow association</param>
        private void SetDefaultContentApprovalWorkflow(SPList targetList, SPWorkflowAssociation association)
        {
            // Lists without minor versions are left unchanged. Otherwise, SetDefault "ON" makes
            // this association the default approval workflow, enabling moderation with
            // approver-only drafts if it was off. SetDefault off clears the default only when it
            // currently points at this association.
            if (targetList.EnableMinorVersions)
            {
                if (targetList.DefaultContentApprovalWorkflowId != association.Id && this.associationParams.SetDefaultApprovalWorkflow)
                {
                    if (!targetList.EnableModeration)
                    {
                        targetList.EnableModeration = true;
                        targetList.DraftVersionVisibility = DraftVisibilityType.Approver;
                    }

                    targetList.DefaultContentApprovalWorkflowId = association.Id;
                    targetList.Update();
                }
                else
                {
                    if (targetList.DefaultContentApprovalWorkflowId == association.Id && !this.associationParams.SetDefaultApprovalWorkflow)
                    {
                        targetList.DefaultContentApprovalWorkflowId = Guid.Empty;
                        targetList.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Associate site workflow
        /// </summary>
        private void AssociateSiteWorkflow()
        {
            SPWorkflowAssociation workflowAssociation;

            if (this.associationParams.AssociationGuid == Guid.Empty)
            {
#pragma warning disable 618
                // Web associations take list objects, so both GUIDs must resolve to lists on this
                // web.
                workflowAssociation = SPWorkflowAssociation.CreateWebAssociation(this.Web.WorkflowTemplates[new Guid(this.associationParams.BaseTemplate)], this.associationParams.AssociationName, this.Web.Lists[this.associationParams.TaskListGuid], this.Web.Lists[this.associationParams.HistoryListGuid]);

                PopulateAssociationParams(workflowAssociation);
                this.Web.WorkflowAssociations.Add(workflowAssociation);
#pragma warning restore 618
            }
            else
            {
                workflowAssociation = this.Web.WorkflowAssociations[this.associationParams.AssociationGuid];

                //We call this method because internal flag will be updated
#pragma warning disable 618
                workflowAssociation.SetTaskList(this.Web.Lists[this.associationParams.TaskListGuid]);
                workflowAssociation.SetHistoryList(this.Web.Lists[this.associationParams.HistoryListGuid]);                

                PopulateAssociationParams(workflowAssociation);
                this.Web.WorkflowAssociations.Update(workflowAssociation);
#pragma warning restore 618
            }
        }

        /// <summary>
        /// Populate connected association with supplied parameters
        /// </summary>
        /// <param name="association">Association to populate</param>
        private void PopulateAssociationParams(SPWorkflowAssociation association)
        {
            // Copies every parsed flag onto the association, so an edited association takes the
            // form's current values.
            association.AllowManual = this.associationParams.AllowManual;
            association.Name = this.associationParams.AssociationName;
            association.AutoStartCreate = this.associationParams.AutoStartCreate;
            association.AutoStartChange = this.associationParams.AutoStartChange;
            association.AllowManual = this.associationParams.AllowManual;
            association.LockItem = this.associationParams.LockItem;
            association.ContentTypePushDown = this.associationParams.ContentTypePushDown;

            // The manual-start permission mask is rebuilt from empty. With the permission flag on,
            // it requires ManageLists when a target list GUID is set, and ManageWeb otherwise, as
            // for web or site content type associations.
            if (association.AllowManual)
            {
                association.PermissionsManual = SPBasePermissions.EmptyMask;
                if (this.associationParams.RequireManagedListPermisions)
                {
                    association.PermissionsManual |= this.associationParams.TargetListGuid != Guid.Empty ? SPBasePermissions.ManageLists : SPBasePermissions.ManageWeb;
                }
            }

            // Stores the JSON posted in the hidden association-data field, which
            // RunWorkflowOnListItems later uses as initiation data.
            association.AssociationData = GetAssociationData();
        }

        #region Workflow association parameters struct

        /// <summary>
        /// Chooses which association collection GetAssociations returns and which Associate method
        /// HandleAssociateWorkflow calls.
        /// </summary>
        [Serializable]
        private enum WorkflowAssociationType
        {
            ListAssociation,
            WebAssociation,
            ListContentTypeAssociation,
            SiteContentTypeAssociation
        }

        /// <summary>
        /// Serializable so the whole struct can be stored in ViewState and restored on postback.
        /// Being a struct, the copy in ViewState is separate from the page field that Ok_Click
        /// changes.
        /// </summary>
        [Serializable]
        private struct AssociationParams
        {
            /// <summary>
            /// Association name
            /// </summary>
            internal string AssociationName;

            /// <summary>
            /// Workflow base template
            /// </summary>
            internal string BaseTemplate;

            /// <summary>
            /// Auto start on create
            /// </summary>
            internal bool AutoStartCreate;

            /// <summary>
            /// Auto start on change
            /// </summary>
            internal bool AutoStartChange;

            /// <summary>
            /// Allow manual start
            /// </summary>
            internal bool AllowManual;

            /// <summary>
            /// Require managed list permissions
            /// </summary>
            internal bool RequireManagedListPermisions;

            /// <summary>
            /// Set this workflow as default approval workflow
            /// </summary>
            internal bool SetDefaultApprovalWorkflow;

            /// <summary>
            /// Disable edits this during workflow execution
            /// </summary>
            internal bool LockItem;

            /// <summary>
            /// Association Id. Empty guid if workfow is not yet associated
            /// </summary>
            internal Guid AssociationGuid;

            /// <summary>
            /// Workflow type. One of WorkflowAssociationType
            /// </summary>
            internal WorkflowAssociationType AssociationType;

            /// <summary>
            /// Target list properties
            /// </summary>
            internal Guid TargetListGuid;

            /// <summary>
            /// Task list properties
            /// </summary>
            internal Guid TaskListGuid;
            /// <summary>
            /// Title of the task list. It is set from a "z"-prefixed parameter with the prefix
            /// removed, or from the raw value for site content type associations.
            /// </summary>
            internal string TaskListName;

            /// <summary>
            /// History list properties
            /// </summary>
            internal Guid HistoryListGuid;
            /// <summary>
            /// Title of the history list, set the same way as TaskListName.
            /// </summary>
            internal string HistoryListName;

            /// <summary>
            /// Target list content type
            /// </summary>
            internal SPContentTypeId ContentTypeId;

            /// <summary>
            /// Push down the content type workflow association to the list content types
            /// </summary>
            internal bool ContentTypePushDown;
        }

        #endregion
    }
}
