/*
 * Runs a layouts page that associates a geocoding workflow with a list, web or content type and
 * stores the location settings that go with it. On the first request the association settings are
 * read from the query string into a struct that ViewState carries across postbacks. Render embeds
 * a hosted page in an iframe and passes it the client IDs of the hidden fields and the OK button,
 * plus a JSON list of mappable list fields. Ok_Click reads the location configuration back from a
 * hidden field and sets up the location, shape and enrichment columns. It then creates the task
 * and history lists and the association, and for list associations it may start the workflow on
 * every item on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;

namespace ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages
{
    /// <summary>
    /// The page is bound to the current list through SPContext, and it gets its association
    /// settings from the query parameters of the standard workflow association pages.
    /// </summary>
    public class GeocodeWorkflowAssociationFormJ : LayoutsPageBase
    {
        /// <summary>
        /// ViewState can only hold serializable values, so the struct and its enum are marked
        /// Serializable and survive postbacks as one boxed copy.
        /// </summary>
        [Serializable]
        private struct AssociationParams
        {
            public string AssociationName;
            public string BaseTemplate;
            public bool AutoStartCreate;
            public bool AutoStartChange;
            public bool AllowManual;
            /// <summary>
            /// It only takes effect when AllowManual is set; PopulateAssociationParams then adds
            /// the ManageLists or ManageWeb permission to manual starts.
            /// </summary>
            public bool RequireManagedListPermisions;
            public bool SetDefaultApprovalWorkflow;
            /// <summary>
            /// True only when the AllowEdits parameter equals "FALSE", so the item is locked
            /// exactly when edits are disallowed.
            /// </summary>
            public bool LockItem;
            /// <summary>
            /// Guid.Empty means a new association is created; a non-empty value makes the
            /// Associate* methods update the existing association instead.
            /// </summary>
            public Guid AssociationGuid;
            public WorkflowAssociationType AssociationType;
            /// <summary>
            /// It stays Guid.Empty for web and site content type associations;
            /// PopulateAssociationParams relies on that to choose between ManageLists and
            /// ManageWeb.
            /// </summary>
            public Guid TargetListGuid;
            /// <summary>
            /// Either the Guid of an existing list is set, or, when the query value was prefixed
            /// with "z", only TaskListName is set and the list is created later.
            /// </summary>
            public Guid TaskListGuid;
            public string TaskListName;
            /// <summary>
            /// It follows the same Guid-or-name rule as the task list fields.
            /// </summary>
            public Guid HistoryListGuid;
            public string HistoryListName;
            /// <summary>
            /// It is only filled for the two content type association kinds.
            /// </summary>
            public SPContentTypeId ContentTypeId;
            public bool ContentTypePushDown;
        }

        protected System.Web.UI.WebControls.Button OK;
        protected System.Web.UI.WebControls.HiddenField hdnSharePointListFields;
        protected System.Web.UI.WebControls.HiddenField hdnAssociationData;
        protected System.Web.UI.WebControls.HiddenField hdnLocationFieldConfiguration;
        protected System.Web.UI.WebControls.HiddenField hdnDataEnrichmentParameter;
        protected System.Web.UI.WebControls.PlaceHolder iframeDiv;
        protected System.Web.UI.WebControls.Literal ltPageTitle;
        protected System.Web.UI.WebControls.Literal ltPageTitleInTitleArea;

        private AssociationParams associationParams;
        /// <summary>
        /// This description is given to a history list created by CreateHistoryList; the task list
        /// description below plays the same role in CreateTaskList.
        /// </summary>
        private string historyListDescription = "Custom History List";
        private string taskListDescription = "Custom Task List";
        /// <summary>
        /// CreateList's loop runs from 0 to this value inclusive, so it tries 101 names before it
        /// gives up.
        /// </summary>
        private const int CreateListTryCount = 100;
        /// <summary>
        /// The {0} placeholder receives the requested base list name, not the last suffixed name
        /// that was tried.
        /// </summary>
        private string listCreationFailed = "Failed to create list {0} as a list with same name already exists";
        private string workflowAssociationFailed = "Error occurred while associating Workflow template. {0}";
        [Serializable]
        private enum WorkflowAssociationType { ListAssociation, WebAssociation, ListContentTypeAssociation, SiteContentTypeAssociation }

        /// <summary>
        /// Titles are only set on the first GET. InitializeParams runs on every request, so
        /// associationParams is filled before the click handlers run later in the page lifecycle.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                ltPageTitle.Text = global::ESRI.ArcGIS.Mapping.SharePoint.Core.Resources.Strings.PageTitle_EsriMapsLocateWorkflow;
                ltPageTitleInTitleArea.Text = global::ESRI.ArcGIS.Mapping.SharePoint.Core.Resources.Strings.PageTitle_EsriMapsLocateWorkflow;
            }

            InitializeParams();
        }

        /// <summary>
        /// PageMethods must be enabled for the static GetToken web method to be callable from
        /// client script.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            ScriptManager sm = ScriptManager.GetCurrent(Page);
            // If ScriptManager is not present, create new script manager and enable PageMethods
            if (sm == null)
            {
                ScriptManager sm1 = new ScriptManager();
                sm1.EnablePageMethods = true;
                // Inserting the new ScriptManager at index 0 puts it ahead of every other control
                // in the form.
                Page.Form.Controls.AddAt(0, sm1);
            }
            else  // enable PageMethods for existing ScriptManager
            {
                sm.EnablePageMethods = true;
            }
        }

        /// <summary>
        /// The page-method proxy is pointed at this page under the site's layouts folder, with the
        /// hive prefix, so client calls reach GetToken on the right site.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            string path = string.Format("PageMethods.set_path(\"{0}/_Layouts/{1}ESRI.ArcGIS.Mapping.SharePoint/pages/GeocodeWorkflowAssociationFormJ.aspx\");", SPContext.Current.Site.Url, SharepointUtils.GetHivePrefix());
            // Client script blocks are emitted in registration order, so this lone semicolon ends
            // any statement that came before the set_path call.
            ScriptManager.RegisterClientScriptBlock(this as Page, typeof(GeocodeWorkflowAssociationFormJ), "semicolon", ";", true);
            ScriptManager.RegisterClientScriptBlock(this as Page, typeof(GeocodeWorkflowAssociationFormJ), "set_path", path, true);
            // The iframe and field list are built here, after the event handlers have run, so they
            // are rebuilt on every render, including postbacks.
            InitializeJazzComponents();

            base.Render(writer);
        }

        /// <summary>
        /// Three settings are read from the configuration list of the root web. First throws if an
        /// item is missing, which ends up in the catch and sends the user to the error page with
        /// that message.
        /// </summary>
        private void InitializeJazzComponents()
        {
            string arcGISConnection = "";
            string allowSignInOverHttpProxy = "";
            string emProxy = "";

            try
            {
                SPList configurationList =
                    SPContext.Current.Site.RootWeb.Lists[ListConstants.ConfigurationSettingList];

                SPListItem item = configurationList.Items.Cast<SPListItem>().First(item1 => Equals(item1[ListConstants.Title], "ArcGISConnection"));
                // The fallback ("", "False", "proxy.ashx") only applies when the Value column is
                // empty; a non-string value becomes null through the as cast.
                arcGISConnection = (item[ListConstants.ConfigurationSettingList_Value] ?? "") as string;

                item = configurationList.Items.Cast<SPListItem>().First(item1 => Equals(item1[ListConstants.Title], "AllowSignInOverHttpProxy"));
                allowSignInOverHttpProxy = (item[ListConstants.ConfigurationSettingList_Value] ?? "False") as string;

                item = configurationList.Items.Cast<SPListItem>().First(item1 => Equals(item1[ListConstants.Title], "EsriMapsProxy"));
                emProxy = (item[ListConstants.ConfigurationSettingList_Value] ?? "proxy.ashx") as string;

                // Along with the connection and proxy settings, the hosted page receives the
                // client IDs of the hidden fields and the OK button; Ok_Click later reads those
                // same hidden fields.
                Dictionary<string, string> iframeQueryParams = new Dictionary<string, string>();
                iframeQueryParams.Add("ArcGISConnection", arcGISConnection);
                iframeQueryParams.Add("EsriMapsWebRoot", ListConstants.EsriMapsWebRootPath);
                iframeQueryParams.Add("EsriMapsProxyUrl", emProxy);
                // The app ID is read from the site's stored credentials at read-only level.
                iframeQueryParams.Add("OAuthAppId", TokenProvider.GetCredentialValue(SPContext.Current.Site, "AppId", PermissionsLevel.ReadOnly, false));
                
                iframeQueryParams.Add("hdnAssociationData", hdnAssociationData.ClientID);
                iframeQueryParams.Add("hdnSharePointListFields", hdnSharePointListFields.ClientID);
                iframeQueryParams.Add("hdnLocationFieldConfiguration", hdnLocationFieldConfiguration.ClientID);
                iframeQueryParams.Add("hdnDataEnrichmentParameter", hdnDataEnrichmentParameter.ClientID);
                iframeQueryParams.Add("OK", OK.ClientID);

                iframeQueryParams.Add("SiteUrlRelative", SPContext.Current.Web.ServerRelativeUrl);
                iframeQueryParams.Add("InitTarget", "EsriMapsLocate");
                iframeQueryParams.Add("InitScriptPath", "AddDataInit.js");
                iframeQueryParams.Add("SPLanguage", SPContext.Current.Web.Locale.Name);
                iframeQueryParams.Add("AllowSignInOverHttpProxy", allowSignInOverHttpProxy);
                iframeQueryParams.Add("ListId", SPContext.Current.ListId.ToString());

                // The iframe has a fixed size, and its src is built by GetFullHostedPageUrl from
                // the parameter dictionary.
                iframeDiv.Controls.Add(new LiteralControl(String.Format("<iframe id='EM4SPBCS' src='{0}' scrolling='no' style='width: 430px; height: 650px; border: 0' frameborder='0'></iframe>", SharepointUtils.GetFullHostedPageUrl(iframeQueryParams))));

                // Each entry is an [InternalName, Title] pair, so the JSON looks like
                // [["City","City"],["Zip","Zip"]]. Hidden fields and the listed system, date,
                // user, lookup, computed and counter types are left out.
                List<string[]> fieldList = new List<string[]>();
                foreach (SPField field in SPContext.Current.List.Fields)
                {
                    if (field.Hidden || field.Type == SPFieldType.Invalid || field.Type == SPFieldType.WorkflowEventType
                        || field.Type == SPFieldType.WorkflowStatus || field.Type == SPFieldType.ThreadIndex
                        || field.Type == SPFieldType.PageSeparator || field.Type == SPFieldType.Recurrence || field.Type == SPFieldType.AllDayEvent
                        || field.Type == SPFieldType.Attachments || field.Type == SPFieldType.DateTime || field.Type == SPFieldType.Error || field.Type == SPFieldType.User
                        || field.Type == SPFieldType.Computed || field.Type == SPFieldType.Lookup || field.Type == SPFieldType.Counter)
                        continue;
                    fieldList.Add(new string[] { field.InternalName, field.Title });
                }

                hdnSharePointListFields.Value = JsonSerializer.Serialize<List<string[]>>(fieldList);
            }
            catch (Exception e)
            {
                // Any failure while building the iframe or field list, including a missing setting
                // item, replaces the page with the error page.
                SPUtility.TransferToErrorPage(e.Message);
            }
        }

        /// <summary>
        /// A null left value sorts before a non-null right value, but a null right value returns 0.
        /// For example, (null,"a") gives -1, ("a",null) gives 0 and (null,null) gives 0. Two
        /// non-null values use the culture-sensitive string.Compare.
        /// </summary>
        private static int CompareFieldInfo(string left, string right)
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

            return string.Compare(left, right);
        }

        private void PopulateFormFields(SPWorkflowAssociation existingAssociation)
        {
        }

        /// <summary>
        /// The data is serialized as JSON and stored on the association by
        /// PopulateAssociationParams. InitiateWorkflowOnFinish is always true here, so once
        /// Ok_Click reads it back it queues the run over all items.
        /// </summary>
        private string GetAssociationData()
        {
            return JsonSerializer.Serialize<GeocodeWorkflowAssociationData>(
                new GeocodeWorkflowAssociationData
                    {
                        CreateTaskToReviewAddressMatchCandidates = false,
                        Description = "",
                        Title = "",
                        InitiateWorkflowOnFinish = true,
                        User =
                            new UserEntity
                                {
                                    LoginName = SPContext.Current.Web.CurrentUser.LoginName,
                                    Name = SPContext.Current.Web.CurrentUser.Name,
                                    Email = SPContext.Current.Web.CurrentUser.Email
                        }
                    });
        }

        /// <summary>
        /// An empty result makes Ok_Click skip all configuration and association work and go
        /// straight to the redirect.
        /// </summary>
        private string GetConfiguration()
        {
            return hdnLocationFieldConfiguration.Value ?? string.Empty;
        }

        /// <summary>
        /// The order matters: validate the configuration, set up the location field and its
        /// columns, remove any old association, update the list, then create the association and
        /// queue the item run.
        /// </summary>
        protected void Ok_Click(object sender, EventArgs e)
        {
            try
            {
                var configuration = GetConfiguration();
                SPList currentList = SPContext.Current.List;
                SPWeb currentWeb = SPContext.Current.Web;
                // If there is no configuration, nothing is changed but the redirect still happens.
                if (!string.IsNullOrEmpty(configuration) && SPContext.Current != null && SPContext.Current.List != null)
                {
                    LocationFieldConfiguration conf = JsonSerializer.Deserialize<LocationFieldConfiguration>(configuration);
                    if (conf == null)
                    {
                        // Validation failures are thrown as exceptions so that the outer catch
                        // shows their localized messages on the error page.
                        throw new Exception(Strings.InvalidLocationFieldConfiguration);
                    }
                    if (conf.AddressFieldsMapping == null || !conf.AddressFieldsMapping.IsConfigured)
                    {
                        throw new Exception(Strings.AddressMappingNotConfigured);
                    }

                    // Called before serialization, so the geometry service URL from the settings
                    // list is stored in the field configuration.
                    SetGeometryServiceUrl(conf);

                    bool alreadyExists = true;
                    LocationOnMapCustomField locationCustomField = SharepointUtils.GetFirstFieldOfTypeName(currentList, "ESRI.ArcGIS.Mapping.SharePoint.Location") as LocationOnMapCustomField;

                    // Create location field if doesn't exist
                    if (locationCustomField == null)
                    {
                        alreadyExists = false;
                        try
                        {
                            // The field is created by its custom type name with the standard
                            // display name, then added and saved on the list before it is looked
                            // up again.
                            locationCustomField = (currentList.Fields.CreateNewField("ESRI.ArcGIS.Mapping.SharePoint.Location", ListConstants.LocationOnMapDisplayName) as LocationOnMapCustomField);

                            if (locationCustomField != null)
                            {
                                currentList.Fields.Add(locationCustomField);
                                currentList.Update();
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }

                    // Looking the field up again from the list gives the instance that the list's
                    // field collection holds for both the existing and the newly created case.
                    locationCustomField = SharepointUtils.GetFirstFieldOfTypeName(SPContext.Current.List, "ESRI.ArcGIS.Mapping.SharePoint.Location") as LocationOnMapCustomField;


                    // Now just set the configuration
                    if (locationCustomField != null)
                    {
                        // Exactly one mapping is kept. A place-name lookup uses the single "Shape"
                        // column and clears the coordinate mapping; otherwise the ShapeX/ShapeY
                        // coordinate columns are used and the shape mapping is cleared.
                        if (conf.PlaceNameLookupInfo != null)
                        {
                            if (conf.ShapeFieldMapping == null)
                            {
                                conf.ShapeFieldMapping = new ShapeFieldMapping() { ShapeFieldName = "Shape" };
                            }
                            conf.CoordinateFieldsMapping = null;
                            SharepointUtils.CreateShapeColumnIfNotExists(currentList);
                        }
                        else
                        {
                            if (conf.CoordinateFieldsMapping == null)
                            {
                                conf.CoordinateFieldsMapping = new CoordinateFieldsMapping() { XCoordinateFieldName = "ShapeX", YCoordinateFieldName = "ShapeY" };
                            }
                            conf.ShapeFieldMapping = null;
                            // conf is passed by ref, so the helper can replace the configuration
                            // before it is serialized into the field.
                            SharepointUtils.CreateShapeColumnsForList(currentList, ref conf);
                        }

                        // The flag is set just before serialization, so the stored configuration
                        // always carries it.
                        conf.CreateFieldsAutomatically = true;
                        locationCustomField.SetConfiguration(JsonSerializer.Serialize<LocationFieldConfiguration>(conf));
                        locationCustomField.Update();
                    }

                    // The old association is removed and the Guid cleared, so AssociateWorkflow
                    // takes the create branch and builds a fresh association instead of updating
                    // one.
                    if (associationParams.AssociationGuid != Guid.Empty)
                    {
                        GetAssociations().Remove(associationParams.AssociationGuid);
                        associationParams.AssociationGuid = Guid.Empty;
                    }
                    // Recreate the field as per updated configuration
                    if (alreadyExists && locationCustomField != null)
                    {
                        string fieldSchema = locationCustomField.SchemaXml;
                        currentList.Fields.Delete(locationCustomField.InternalName);
                        currentList.Update();
                        currentList.Fields.AddFieldAsXml(fieldSchema);
                        currentList.Update();
                    }

                    List<CustomLocationTypeField> customFields = null;
                    if (conf.PlaceNameLookupInfo != null && conf.PlaceNameLookupInfo.IsCustom)
                    {
                        customFields = conf.PlaceNameLookupInfo.OutFields;
                    }

                    // fieldVariables maps column alias to type from both sources. Dictionary.Add
                    // throws on a duplicate alias, for example an enrichment variable and a custom
                    // out field that share a name, and that surfaces as the error page.
                    if (hdnDataEnrichmentParameter.Value != "" || customFields != null)
                    {
                        Dictionary<string, string> fieldVariables = new Dictionary<string, string>();

                        if (hdnDataEnrichmentParameter.Value != "")
                        {
                            GeoEnrichmentParameterDataContract dataEnrichmentParams = JsonSerializer.Deserialize<GeoEnrichmentParameterDataContract>(hdnDataEnrichmentParameter.Value);
                            // The parameters are re-serialized into the root folder's property
                            // bag, where they can be read back under the "DataEnrichParameter"
                            // key.
                            currentList.RootFolder.Properties["DataEnrichParameter"] = JsonSerializer.Serialize<GeoEnrichmentParameterDataContract>(dataEnrichmentParams);

                            foreach (global::ESRI.ArcGIS.Mapping.Core.GeoEnrich.PackVariable variable in dataEnrichmentParams.Variables)
                            {
                                fieldVariables.Add(variable.Alias, variable.Type);
                            }
                        }

                        if (customFields != null)
                        {
                            foreach (CustomLocationTypeField customField in customFields)
                            {
                                fieldVariables.Add(customField.Alias, customField.Type);
                            }
                        }

                        GeoEnrichmentSharePointHelper.AddColumnsToSharePointList(currentList, fieldVariables);
                    }

                    // When the form sent no enrichment parameters, a value left from an earlier
                    // configuration is removed so the list no longer carries it.
                    if (string.IsNullOrEmpty(hdnDataEnrichmentParameter.Value) && currentList.GetRootFolderProperty("DataEnrichParameter") != null)
                    {
                        currentList.RootFolder.Properties.Remove("DataEnrichParameter");
                    }

                    // The root folder must be updated for the property bag change to be saved; the
                    // list update follows.
                    currentList.RootFolder.Update();
                    currentList.Update();

                    // HandleAssociateWorkflow only returns an association for list associations,
                    // so the background run below only happens for that kind.
                    var association = AssociateWorkflow();

                    if(association != null)
                    {
                        var associationData = association.AssociationData;
                        if(!string.IsNullOrEmpty(associationData))
                        {
                            var assocDataObj = JsonSerializer.Deserialize<GeocodeWorkflowAssociationData>(associationData);
                            if(assocDataObj != null)
                            {
                                if (assocDataObj.InitiateWorkflowOnFinish == true)
                                {
                                    // The worker thread gets plain identifiers and the user token
                                    // instead of the request's SP objects; it reopens the site
                                    // itself from the URL.
                                    Object[] queueData = new Object[] { currentWeb.Url, currentList.ID, association.Id, currentWeb.CurrentUser != null ? currentWeb.CurrentUser.UserToken : null, };
                                    System.Threading.ThreadPool.QueueUserWorkItem(RunWorkflowOnListItems, queueData);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SPUtility.TransferToErrorPage(ex.Message);
            }

            // The user returns to the workflow settings page, and the source and query string are
            // carried along.
            SPUtility.Redirect("WrkSetng.aspx", SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.UseSource, HttpContext.Current, Page.ClientQueryString);
        }

        /// <summary>
        /// The URL is set only when exactly one "GeometryService" item exists. The value is parsed
        /// as a URL field value, so only the part before the comma separator is kept. Zero or
        /// several matches, or any exception, leave conf unchanged.
        /// </summary>
        private void SetGeometryServiceUrl(LocationFieldConfiguration conf)
        {
            try
            {
                // Not all users may have write/read access to the ConfigurationSettings list. So use GetSPWebNoDisposeRequired extension method
                var rootSite = SPCoreUtility.GetSPWebNoDisposeRequired(SPContext.Current.Site);

                if (rootSite != null && rootSite.Lists != null)
                {
                    var settingList = rootSite.Lists.TryGetList(ListConstants.ConfigurationSettingList);

                    var itemCol = settingList.Items;

                    if (settingList != null && itemCol != null && settingList.Fields.ContainsField(ListConstants.ConfigurationSettingList_Value) && itemCol.Count > 0)
                    {
                        var filteredItems = itemCol.Cast<SPListItem>().Where(item => Equals(item["Title"], "GeometryService"));
                        if (filteredItems.Count() == 1)
                        {
                            var item = filteredItems.ElementAt(0);
                            var urlField = new SPFieldUrlValue(item[ListConstants.ConfigurationSettingList_Value] as string);

                            if (urlField != null)
                            {
                                conf.GeometryServiceUrl = urlField.Url;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on a thread pool thread. It opens its own site with the user's token when there is
        /// one, so the workflows start as that user. Each item is started in its own try, so a
        /// failure on one item is traced and the loop goes on.
        /// </summary>
        private void RunWorkflowOnListItems(object workflowInfo)
        {
            try
            {
                object[] infoArray = workflowInfo as object[];

                string webUrl = infoArray[0] as string;
                Guid listId = (Guid)infoArray[1];
                Guid wfAssociationId = (Guid)infoArray[2];
                SPUserToken userToken = infoArray[3] as SPUserToken;

                using (SPSite site = userToken != null ? new SPSite(webUrl, userToken) : new SPSite(webUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList list = web.Lists.GetList(listId, false);
                        if (list != null)
                        {
                            SPWorkflowAssociation association = list.WorkflowAssociations[wfAssociationId];
                            if (association != null)
                            {
                                SPListItemCollection listItems = list.Items;
                                foreach (SPListItem item in listItems)
                                {
                                    try
                                    {
                                        site.WorkflowManager.StartWorkflow(item, association, association.AssociationData, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Diagnostics.Trace.TraceError("Failed to start workflow on list item {0}: {1}", item.ID, ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Failed to start workflows on list items: {0}", ex);
            }
        }

        /// <summary>
        /// Creates the lists and the association without any location field setup, then redirects.
        /// Failures are wrapped in the association-failed message.
        /// </summary>
        protected void AssociateWorkflow_Click(object sender, EventArgs e)
        {
            try
            {
                CreateTaskList();
                CreateHistoryList();

                HandleAssociateWorkflow();

                SPUtility.Redirect("WrkSetng.aspx", SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.UseSource, HttpContext.Current, Page.ClientQueryString);
            }
            catch (Exception exception)
            {
                SPUtility.TransferToErrorPage(string.Format(CultureInfo.CurrentCulture, workflowAssociationFailed, exception.Message));
            }
        }

        /// <summary>
        /// The lists are created first because the association methods bind to TaskListGuid and
        /// HistoryListGuid, which CreateList fills in.
        /// </summary>
        private SPWorkflowAssociation AssociateWorkflow()
        {
            CreateTaskList();
            CreateHistoryList();

            return HandleAssociateWorkflow();
        }

        /// <summary>
        /// This static page method is reachable because OnInit enables page methods and Render sets
        /// the proxy path; it returns a read-only token for the current site.
        /// </summary>
        [WebMethod]
        public static string GetToken()
        {
            return TokenProvider.GetToken(SPContext.Current.Site, PermissionsLevel.ReadOnly, true);
        }

        /// <summary>
        /// The struct is stored in ViewState on the first request and restored on postbacks, so the
        /// query parameters are only parsed once.
        /// </summary>
        private void InitializeParams()
        {
            if (this.ViewState["associationParams"] == null)
            {
                InitializeAssociationParams();
                this.ViewState["associationParams"] = associationParams;
                SPWorkflowAssociation existingAssociation = GetExistingAssociation();
                PopulateFormFields(existingAssociation); 
            }
            else
            {
                associationParams = (AssociationParams)this.ViewState["associationParams"];
            }
        }

        private void InitializeAssociationParams()
        {
            associationParams = new AssociationParams();
            associationParams.AssociationName = Request.Params["WorkflowName"];
            associationParams.BaseTemplate = Request.Params["WorkflowDefinition"];
            // The checkbox values match "ON" without regard to case; a missing parameter compares
            // as null, which is not 0, so the flag stays false.
            associationParams.AutoStartCreate = StringComparer.OrdinalIgnoreCase.Compare(Request.Params["AutoStartCreate"], "ON") == 0;
            associationParams.AutoStartChange = StringComparer.OrdinalIgnoreCase.Compare(Request.Params["AutoStartChange"], "ON") == 0;
            associationParams.AllowManual = StringComparer.OrdinalIgnoreCase.Compare(Request.Params["AllowManual"], "ON") == 0;
            associationParams.RequireManagedListPermisions = StringComparer.OrdinalIgnoreCase.Compare(Request.Params["ManualPermManageListRequired"], "ON") == 0;
            associationParams.SetDefaultApprovalWorkflow = StringComparer.OrdinalIgnoreCase.Compare(Request.Params["SetDefault"], "ON") == 0;
            associationParams.LockItem = StringComparer.OrdinalIgnoreCase.Compare(Request.Params["AllowEdits"], "FALSE") == 0;
            associationParams.ContentTypePushDown = StringComparer.OrdinalIgnoreCase.Compare(Request.Params["UpdateLists"], "TRUE") == 0;

            // new Guid throws FormatException for a malformed value, which fails the page load.
            string associationGuid = Request.Params["GuidAssoc"];
            if (!string.IsNullOrEmpty(associationGuid))
            {
               associationParams.AssociationGuid = new Guid(associationGuid);
            }

            InitializeAssociationTypeParams();
            InitializeTaskListParams();
            InitializeHistoryListParams();
        }

        /// <summary>
        /// Four cases: ctype and List give a list content type association, ctype alone a site
        /// content type association, List alone a list association, and neither a web association.
        /// </summary>
        private void InitializeAssociationTypeParams()
        {
            string targetList = Request.QueryString["List"];
            string contentTypeId = Request.QueryString["ctype"];
            if (!string.IsNullOrEmpty(contentTypeId))
            {
                if (!string.IsNullOrEmpty(targetList))
                {
                    associationParams.AssociationType = WorkflowAssociationType.ListContentTypeAssociation;
                    associationParams.TargetListGuid = new Guid(targetList);
                }
                else
                {
                    associationParams.AssociationType = WorkflowAssociationType.SiteContentTypeAssociation;
                }

                associationParams.ContentTypeId = new SPContentTypeId(contentTypeId);
            }
            else
            {
                if (!string.IsNullOrEmpty(targetList))
                {
                    associationParams.AssociationType = WorkflowAssociationType.ListAssociation;
                    associationParams.TargetListGuid = new Guid(targetList);
                }
                else
                {
                    associationParams.AssociationType = WorkflowAssociationType.WebAssociation;
                }
            }
        }

        /// <summary>
        /// A value like "zGeocode Tasks" gives TaskListName "Geocode Tasks" with an empty Guid, so
        /// CreateTaskList makes the list. Any other value is parsed as the Guid of an existing
        /// list. Site content type associations keep the raw value as a title.
        /// </summary>
        private void InitializeTaskListParams()
        {
            string taskList = Request.Params["TaskList"];
            if (associationParams.AssociationType == WorkflowAssociationType.SiteContentTypeAssociation)
            {
                associationParams.TaskListName = taskList;
                return;
            }

            if (taskList.StartsWith("z"))
            {
                associationParams.TaskListName = taskList.Substring(1);
                return;
            }

            associationParams.TaskListGuid = new Guid(taskList);
        }

        /// <summary>
        /// The same rules as for the task list apply: a "z" prefix means a new list name, anything
        /// else an existing list Guid, and site content types keep a raw title.
        /// </summary>
        private void InitializeHistoryListParams()
        {
            string historyList = Request.Params["HistoryList"];
            if (associationParams.AssociationType == WorkflowAssociationType.SiteContentTypeAssociation)
            {
                associationParams.HistoryListName = historyList;
                return;
            }

            if (historyList.StartsWith("z"))
            {
                associationParams.HistoryListName = historyList.Substring(1);
            }
            else
            {
                associationParams.HistoryListGuid = new Guid(historyList);
            }
        }

        private SPWorkflowAssociation GetExistingAssociation()
        {
            if (associationParams.AssociationGuid != Guid.Empty)
            {
                return GetAssociations()[associationParams.AssociationGuid];
            }

            return null;
        }

        /// <summary>
        /// The switch picks the collection that matches the association kind; the default branch
        /// serves web associations.
        /// </summary>
        private SPWorkflowAssociationCollection GetAssociations()
        {
            switch (associationParams.AssociationType)
            {
                case WorkflowAssociationType.ListAssociation:
                    return Web.Lists[associationParams.TargetListGuid].WorkflowAssociations;
                case WorkflowAssociationType.ListContentTypeAssociation:
                    return Web.Lists[associationParams.TargetListGuid].ContentTypes[associationParams.ContentTypeId].WorkflowAssociations;
                case WorkflowAssociationType.SiteContentTypeAssociation:
                    return Web.ContentTypes[associationParams.ContentTypeId].WorkflowAssociations;
                default:
                    return Web.WorkflowAssociations;
            }
        }

        /// <summary>
        /// Site content type associations bind lists by title, so no list is created for them. The
        /// new Guid is written back so the Associate* methods can look the list up.
        /// </summary>
        private void CreateTaskList()
        {
            if (associationParams.TaskListGuid == Guid.Empty && associationParams.AssociationType != WorkflowAssociationType.SiteContentTypeAssociation)
            {
                associationParams.TaskListGuid = CreateList(associationParams.TaskListName, taskListDescription, SPListTemplateType.Tasks);
            }
        }

        private void CreateHistoryList()
        {
            if (associationParams.HistoryListGuid == Guid.Empty && associationParams.AssociationType != WorkflowAssociationType.SiteContentTypeAssociation)
            {
                associationParams.HistoryListGuid = CreateList(associationParams.HistoryListName, historyListDescription, SPListTemplateType.WorkflowHistory);
            }
        }

        /// <summary>
        /// For name "Tasks" it tries "Tasks", then "Tasks0", "Tasks1" and so on up to "Tasks99",
        /// and returns the Guid of the first name not in use. If all 101 names are taken it throws.
        /// </summary>
        private Guid CreateList(string name, string description, SPListTemplateType type)
        {
            string listName = name;
            for (int count = 0; count <= CreateListTryCount; count++)
            {
                if (Web.Lists.TryGetList(listName) == null)
                {
                    return (Web.Lists.Add(listName, description, type));
                }

                // The suffix comes from the attempt that just failed, so the first retry uses "0".
                listName = name + count.ToString(CultureInfo.InvariantCulture);
            }

            throw new Exception(string.Format(CultureInfo.CurrentCulture, listCreationFailed, name));
        }

        /// <summary>
        /// Only the list case assigns the result, so web and content type associations make this
        /// method return null.
        /// </summary>
        private SPWorkflowAssociation HandleAssociateWorkflow()
        {
            SPWorkflowAssociation association = null;

            switch (associationParams.AssociationType)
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
        /// Site content type associations take list titles instead of SPList objects. An existing
        /// association gets its titles replaced before the other settings are applied.
        /// </summary>
        private void AssociateSiteContentTypeWorkflow()
        {
            SPContentType contentType = Web.ContentTypes[associationParams.ContentTypeId];

            SPWorkflowAssociation association;
            if (associationParams.AssociationGuid == Guid.Empty)
            {
                association = SPWorkflowAssociation.CreateWebContentTypeAssociation(
                    Web.WorkflowTemplates[new Guid(associationParams.BaseTemplate)],
                    associationParams.AssociationName,
                    associationParams.TaskListName,
                    associationParams.HistoryListName);

                PopulateAssociationParams(association);

                contentType.WorkflowAssociations.Add(association);
            }
            else
            {
                association = contentType.WorkflowAssociations[associationParams.AssociationGuid];
                association.TaskListTitle = associationParams.TaskListName;
                association.HistoryListTitle = associationParams.HistoryListName;
                PopulateAssociationParams(association);
                contentType.WorkflowAssociations.Update(association);
            }

            // When push-down is requested, the changed associations are copied to the content
            // types that inherit from this one.
            if (associationParams.ContentTypePushDown)
            {
                contentType.UpdateWorkflowAssociationsOnChildren(false);
            }
        }

        /// <summary>
        /// An existing association is rebound to the current task and history lists before the rest
        /// of its settings are copied.
        /// </summary>
        private void AssociateListContentTypeWorkflow()
        {
            SPContentType contentType = Web.Lists[associationParams.TargetListGuid].ContentTypes[associationParams.ContentTypeId];

            SPWorkflowAssociation association;
            if (associationParams.AssociationGuid == Guid.Empty)
            {
                association = SPWorkflowAssociation.CreateListContentTypeAssociation(
                    Web.WorkflowTemplates[new Guid(associationParams.BaseTemplate)],
                    associationParams.AssociationName,
                    Web.Lists[associationParams.TaskListGuid], 
                    Web.Lists[associationParams.HistoryListGuid]);
                PopulateAssociationParams(association);
                contentType.WorkflowAssociations.Add(association);
            }
            else
            {
                association = contentType.WorkflowAssociations[associationParams.AssociationGuid];
                association.SetTaskList(Web.Lists[associationParams.TaskListGuid]);
                association.SetHistoryList(Web.Lists[associationParams.HistoryListGuid]);
                PopulateAssociationParams(association);
                contentType.WorkflowAssociations.Update(association);
            }

            if (associationParams.ContentTypePushDown)
            {
                contentType.UpdateWorkflowAssociationsOnChildren(false);
            }
        }

        /// <summary>
        /// After it is added or updated, the association is checked against the list's default
        /// content approval setting and then returned to Ok_Click.
        /// </summary>
        private SPWorkflowAssociation AssociateListWorkflow()
        {
            SPList targetList = Web.Lists[associationParams.TargetListGuid];

            SPWorkflowAssociation association;
            if (associationParams.AssociationGuid == Guid.Empty)
            {
                association = SPWorkflowAssociation.CreateListAssociation(
                    Web.WorkflowTemplates[new Guid(associationParams.BaseTemplate)], 
                    associationParams.AssociationName,
                    Web.Lists[associationParams.TaskListGuid],
                    Web.Lists[associationParams.HistoryListGuid]);
                PopulateAssociationParams(association);
                targetList.WorkflowAssociations.Add(association);
            }
            else
            {
                association = targetList.WorkflowAssociations[associationParams.AssociationGuid];
                association.SetTaskList(Web.Lists[associationParams.TaskListGuid]);
                association.SetHistoryList(Web.Lists[associationParams.HistoryListGuid]);
                PopulateAssociationParams(association);
                targetList.WorkflowAssociations.Update(association);
            }

            SetDefaultContentApprovalWorkflow(targetList, association);

            return association;
        }

        /// <summary>
        /// Only lists with minor versions take part. If the association should be the default and
        /// is not yet, moderation is turned on with drafts visible to approvers, then it is made
        /// the default. If it is the default but should not be, the default is cleared. Otherwise
        /// the list is left as it is.
        /// </summary>
        private void SetDefaultContentApprovalWorkflow(SPList targetList, SPWorkflowAssociation association)
        {
            if (targetList.EnableMinorVersions)
            {
                if (targetList.DefaultContentApprovalWorkflowId != association.Id && associationParams.SetDefaultApprovalWorkflow)
                {
                    if (!targetList.EnableModeration)
                    {
                        targetList.EnableModeration = true;
                        targetList.DraftVersionVisibility = DraftVisibilityType.Approver;
                    }

                    targetList.DefaultContentApprovalWorkflowId = association.Id;
                    targetList.Update();
                }
                else if (targetList.DefaultContentApprovalWorkflowId == association.Id && !associationParams.SetDefaultApprovalWorkflow)
                {
                    targetList.DefaultContentApprovalWorkflowId = Guid.Empty;
                    targetList.Update();
                }
            }
        }

        /// <summary>
        /// This follows the same create-or-update pattern on the web's own association collection.
        /// </summary>
        private void AssociateSiteWorkflow()
        {
            SPWorkflowAssociation association;
            if (associationParams.AssociationGuid == Guid.Empty)
            {
                association = SPWorkflowAssociation.CreateWebAssociation(Web.WorkflowTemplates[new Guid(associationParams.BaseTemplate)], 
                    associationParams.AssociationName,
                    Web.Lists[associationParams.TaskListGuid],
                    Web.Lists[associationParams.HistoryListGuid]);
                PopulateAssociationParams(association);
                Web.WorkflowAssociations.Add(association);
            }
            else
            {
                association = Web.WorkflowAssociations[associationParams.AssociationGuid];
                association.SetTaskList(Web.Lists[associationParams.TaskListGuid]);
                association.SetHistoryList(Web.Lists[associationParams.HistoryListGuid]);
                PopulateAssociationParams(association);
                Web.WorkflowAssociations.Update(association);
            }
        }

        /// <summary>
        /// Manual start permissions are reset to EmptyMask and then, if required, set to
        /// ManageLists when a target list Guid exists or to ManageWeb otherwise. The association
        /// data is always rebuilt for the current user.
        /// </summary>
        private void PopulateAssociationParams(SPWorkflowAssociation association)
        {
            association.Name = associationParams.AssociationName;
            association.AutoStartCreate = associationParams.AutoStartCreate;
            association.AutoStartChange = associationParams.AutoStartChange;
            association.AllowManual = associationParams.AllowManual;
            association.LockItem = associationParams.LockItem;
            association.ContentTypePushDown = associationParams.ContentTypePushDown;
            if (association.AllowManual)
            {
                association.PermissionsManual = SPBasePermissions.EmptyMask;
                if (associationParams.RequireManagedListPermisions)
                {
                    association.PermissionsManual |= associationParams.TargetListGuid != Guid.Empty ? SPBasePermissions.ManageLists : SPBasePermissions.ManageWeb;
                }
            }
            association.AssociationData = GetAssociationData();
        }
    }
}
