/*
 * Geocodes a SharePoint list item when this workflow starts, and flags a review task when the
 * association data asks for one and the geocoder returns more than one candidate. The activation
 * handler reads the item and its association data and decides whether geocoding is needed. It
 * fills the shared fields itemBeingGeocoded, columnValue, address and CreateTask. The Condition1
 * rule on the if-else branch decides whether CreateTaskAction runs, and its MethodInvoking handler
 * builds the task from those same fields. After a run with no fault, OnClosed writes the created
 * task's list item id back into the item's location column. Any exception goes to a fault handler
 * that cancels running instances of this workflow on the item and then logs the error to history.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;

using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.GeocodeWorkflow
{
    public sealed class GeocodeWorkflow : SequentialWorkflowActivity
    {
        /// <summary>
        /// Compared with each workflow's ParentAssociation.BaseId in CancelWorkflow_ExecuteCode to
        /// find the instances of this workflow running on the item.
        /// </summary>
        public Guid workflowId = new Guid("a6ef3fb1-0d21-414b-8a46-b01d484d8e10");
        /// <summary>
        /// Receives the activation properties through the binding in InitializeComponent; its
        /// Originator is the fallback task assignee.
        /// </summary>
        public SPWorkflowActivationProperties workflowProperties = new SPWorkflowActivationProperties();
        public Guid CreateTaskAction_TaskId = System.Guid.NewGuid();
        /// <summary>
        /// Bound to CreateTaskAction's TaskProperties, and filled by
        /// CreateTaskAction_MethodInvoking before the task is created.
        /// </summary>
        public SPWorkflowTaskProperties CreateTaskAction_TaskProperties = new SPWorkflowTaskProperties();
        private const string NONE = "-None-";

        /// <summary>
        /// Set during activation and read later by OnClosed and CancelWorkflow_ExecuteCode; it
        /// stays null if activation returns before the item is read.
        /// </summary>
        SPListItem itemBeingGeocoded;
        GeocodeWorkflowAssociationData workflowAssociationData;

        /// <summary>
        /// The geocode result that OnClosed saves back with the task id; GeocodeListItem sets it,
        /// or the place-name lookup does.
        /// </summary>
        LocationOnMapColumnValue columnValue;
        string address;

        /// <summary>
        /// Set by HandleFault so that OnClosed leaves the item alone after a failure.
        /// </summary>
        bool errorOccurred = false;

        private CodeActivity CancelWorkflow;
        private LogToHistoryListActivity LogErrorToHistory;
        private FaultHandlerActivity faultHandlerActivity;
        private FaultHandlersActivity faultHandlersActivity2;
        private FaultHandlersActivity faultHandlersActivity1;
        private IfElseBranchActivity ifElseBranchActivity1;
        private IfElseActivity ifElseActivity1;
        private OnWorkflowActivated onWorkflowActivatedAction;
        private Microsoft.SharePoint.WorkflowActions.CreateTask CreateTaskAction;

        public GeocodeWorkflow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts from the association data's flag and is cleared whenever geocoding is skipped or
        /// throws. It stays true only if more than one candidate came back, and OnClosed writes the
        /// task id only when it is true.
        /// </summary>
        public bool CreateTask
        {
            get;
            set;
        }

        private void CreateTaskAction_MethodInvoking(object sender, EventArgs e)
        {
            // The assignee is the configured user's login name, or that user's Name if the login
            // name is null; when it is still empty, the workflow originator is used.
            if (workflowAssociationData.User != null)
                CreateTaskAction_TaskProperties.AssignedTo = workflowAssociationData.User.LoginName ?? workflowAssociationData.User.Name;

            if (string.IsNullOrEmpty(CreateTaskAction_TaskProperties.AssignedTo))
                CreateTaskAction_TaskProperties.AssignedTo = workflowProperties.Originator;

            // Replaced before the title and description are built so that neither shows an empty
            // address; this changes the field itself.
            if (String.IsNullOrEmpty(address) == true)
                address = Core.Resources.Strings.UnknownAddress;

            if (string.IsNullOrEmpty(workflowAssociationData.Title))
                CreateTaskAction_TaskProperties.Title = Core.Resources.Strings.ReviewAddressMatchCandidates;
            else
                CreateTaskAction_TaskProperties.Title = string.Format(workflowAssociationData.Title, address);

            CreateTaskAction_TaskProperties.PercentComplete = 0;
            CreateTaskAction_TaskProperties.DueDate = workflowAssociationData.DueDate;

            if (String.IsNullOrEmpty(workflowAssociationData.Description) == true)
                CreateTaskAction_TaskProperties.Description = Core.Resources.Strings.ReviewMatchCandidatesFor + address;
            else
                CreateTaskAction_TaskProperties.Description = String.Format(workflowAssociationData.Description, address);

        }

        protected override ActivityExecutionStatus HandleFault(ActivityExecutionContext executionContext, Exception exception)
        {
            // Records the fault before base handling so that OnClosed skips the write-back.
            errorOccurred = true;
            return base.HandleFault(executionContext, exception);
        }

        protected override void OnClosed(IServiceProvider provider)
        {
            try
            {
                if (!errorOccurred)
                {
                    // CreateTaskAction.ListItemId starts at -1 in InitializeComponent, so a value
                    // above -1 means the task action ran and produced a list item.
                    if (CreateTask && itemBeingGeocoded != null && columnValue != null
                        && CreateTaskAction != null && CreateTaskAction.ListItemId > -1)
                    {
                        // The location field is looked up again here because activation keeps only
                        // the column value and not the field.
                        var geocodeField = SharepointUtils.GetFirstFieldOfTypeName(itemBeingGeocoded.ParentList, "ESRI.ArcGIS.Mapping.SharePoint.Location");
                        if (geocodeField != null)
                        {
                            columnValue.AssociatedTaskListItemId = CreateTaskAction.ListItemId;
                            // The whole column value, now carrying the task id, is serialized to
                            // JSON and saved to the item.
                            itemBeingGeocoded[geocodeField.Id] = JsonSerializer.Serialize<LocationOnMapColumnValue>(columnValue);
                            itemBeingGeocoded.Update();
                        }
                    }
                }
            }
            catch { }
            finally
            {
                base.OnClosed(provider);
            }
        }

        private void onWorkflowActivatedAction_Invoked(object sender, ExternalDataEventArgs e)
        {
            try
            {
                var eventArgs = e as SPActivationEventArgs;
                // Any other event args type falls to the else branch, which clears CreateTask.
                if (eventArgs != null)
                {
                    if (eventArgs.properties == null)
                    {
                        return;
                    }
                    
                    if (string.IsNullOrEmpty(eventArgs.properties.AssociationData))
                    {
                        return;
                    }

                    itemBeingGeocoded = eventArgs.properties.Item;
                    if (itemBeingGeocoded == null)
                    {
                        return;
                    }

                    // This is true only when both ShapeX and ShapeY fields exist and at least one
                    // is null or has empty text; if either field is missing, it stays false.
                    bool regeocodingNeeded = false;
                    if (itemBeingGeocoded.Fields.ContainsField("ShapeX") && itemBeingGeocoded.Fields.ContainsField("ShapeY"))
                    {
                        if (itemBeingGeocoded["ShapeX"] == null || itemBeingGeocoded["ShapeY"] == null)
                        {
                            regeocodingNeeded = true;
                        }
                        else
                        {
                            regeocodingNeeded = string.IsNullOrEmpty(itemBeingGeocoded["ShapeX"].ToString()) || string.IsNullOrEmpty(itemBeingGeocoded["ShapeY"].ToString());
                        }
                    }

                    //set culture information
                    if (itemBeingGeocoded != null && itemBeingGeocoded.ParentList != null && itemBeingGeocoded.ParentList.ParentWeb != null)
                    {
                        // Both cultures follow the site's locale, so resource strings and number
                        // formatting match the web's language.
                        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(itemBeingGeocoded.ParentList.ParentWeb.Locale.Name);
                    }

                    // Outside a web request on SharePoint Foundation, this builds an HttpContext
                    // for the web's URL. The web is stored under HttpHandlerSPWeb so that later
                    // code reading HttpContext.Current can reach it.
                    if (SPContext.Current == null && SharepointUtils.IsSharePointFoundation() && HttpContext.Current == null)
                    {
                        var web = eventArgs.properties.Web;
                        if (web != null)
                        {
                            var request = new HttpRequest("", web.Url, "");
                            HttpContext.Current = new HttpContext(request, new HttpResponse(new System.IO.StringWriter()));
                            HttpContext.Current.Items["HttpHandlerSPWeb"] = web;
                        }
                    }
                    // The cast yields null when the first matching field is not a
                    // LocationOnMapCustomField, and the code below then skips the field-based
                    // checks.
                    var geocodeField = SharepointUtils.GetFirstFieldOfTypeName(itemBeingGeocoded.ParentList, "ESRI.ArcGIS.Mapping.SharePoint.Location") as LocationOnMapCustomField;
                    // Check if PNL is configured for the current location field and call the lookup
                    if (geocodeField != null &&
                        geocodeField.LocationFieldConfiguration != null &&
                        geocodeField.LocationFieldConfiguration.PlaceNameLookupInfo != null &&
                        !regeocodingNeeded)
                    {
                        InvokePlaceNameLookup(itemBeingGeocoded, geocodeField, eventArgs.properties.Site);
                        this.CreateTask = false;
                        return;
                    }
                    GeocodeWorkflowAssociationData data = JsonSerializer.Deserialize<GeocodeWorkflowAssociationData>(eventArgs.properties.AssociationData);
                    if (data == null)
                    {
                        return;
                    }
                    this.CreateTask = data.CreateTaskToReviewAddressMatchCandidates;
                    this.workflowAssociationData = data;

                    LocationFieldConfiguration config = null;
                    SharePointListItemGeocoder geocoder = new SharePointListItemGeocoder();
                    if (geocodeField != null)
                    {
                        string currentAddress = geocoder.GetAddressForItem(itemBeingGeocoded, geocodeField.LocationFieldConfiguration);
                        config = geocodeField.LocationFieldConfiguration;
                        var columnValueString = itemBeingGeocoded[geocodeField.Id] as string;
                        if (!string.IsNullOrEmpty(columnValueString))
                        {
                            var lovm = JsonSerializer.Deserialize<LocationOnMapColumnValue>(columnValueString);
                            if (lovm != null)
                            {
                                // If a candidate selection has been recorded, the flag is reset
                                // and saved, and this run ends without geocoding or a task.
                                if (lovm.HasSelectionBeenMade)
                                {
                                    lovm.HasSelectionBeenMade = false;
                                    itemBeingGeocoded[geocodeField.Id] = JsonSerializer.Serialize<LocationOnMapColumnValue>(lovm);
                                    itemBeingGeocoded.Update();
                                    this.CreateTask = false;
                                    return;
                                }
                                else
                                {
                                    // If the address has changed since the last time geocoded, we want to re-geocode.
                                    bool addressChanged = string.Compare(lovm.LastGeocodedAddress, currentAddress, StringComparison.InvariantCultureIgnoreCase) != 0;
                                    // Geocoding is skipped only when the address is unchanged and
                                    // the coordinates are present.
                                    if (!(addressChanged || regeocodingNeeded))
                                    {
                                        this.CreateTask = false;
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    int candidateCount;
                    // config stays null when no location field was found.
                    this.columnValue = geocoder.GeocodeListItem(itemBeingGeocoded, config, out candidateCount, out address);
                    // For example, with CreateTask true, 3 candidates keep it true and 1 candidate
                    // makes it false.
                    this.CreateTask &= candidateCount > 1;
                }
                else
                {
                    this.CreateTask = false;
                }
            }
            catch (Exception ex)
            {
                // CreateTask is cleared before rethrowing so the workflow faults; the fault
                // handler then cancels and logs.
                this.CreateTask = false;
                //throw exception so that workflow is marked as error
                throw ex;
            }
        }

        private void InvokePlaceNameLookup(SPListItem listItem, LocationOnMapCustomField locationField, SPSite site)
        {
            ListItemPlaceNameLookup plnLookup = new ListItemPlaceNameLookup(listItem, locationField, site);
            LocationOnMapColumnValue columnValue = JsonSerializer.Deserialize<LocationOnMapColumnValue>(listItem[locationField.Id] as string);
            // The lookup runs only when the column has no stored value or the current location
            // data differs from the last geocoded address, and its result replaces the columnValue
            // field.
            if (columnValue == null || plnLookup.CurrentLocationData != columnValue.LastGeocodedAddress)
                plnLookup.LookupAndUpdateListItem(out this.columnValue);
        }

        private void LogErrorToHistory_MethodInvoking(object sender, EventArgs e)
        {
            var log = sender as LogToHistoryListActivity;
            if (log != null)
            {
                if (faultHandlerActivity != null && faultHandlerActivity.Fault != null)
                {
                    // When the caught fault is available, its message is appended to the failure
                    // text.
                    log.HistoryDescription = string.Format("{0} {1}", Core.Resources.Strings.MsgGeocodeWorkFlowYourWorkFlowFailed, faultHandlerActivity.Fault.Message);
                }
                else
                {
                    log.HistoryDescription = string.Format(Core.Resources.Strings.MsgGeocodeWorkFlowGeocodingFailed);
                }
            }
        }

        private void CancelWorkflow_ExecuteCode(object sender, EventArgs e)
        {
            // Errors are swallowed so that LogErrorToHistory, which follows this activity in the
            // same fault handler, still runs.
            try
            {
                if (this.itemBeingGeocoded != null && this.itemBeingGeocoded.Workflows != null)
                {
                    foreach (SPWorkflow workflow in this.itemBeingGeocoded.Workflows)
                    {
                        // InternalState is a flag set, so the Running bit is tested with a mask;
                        // only incomplete, running instances of this association are cancelled.
                        if (workflow.ParentAssociation.BaseId == this.workflowId && !workflow.IsCompleted && (workflow.InternalState & SPWorkflowState.Running) != 0)
                        {
                            SPWorkflowManager.CancelWorkflow(workflow);
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Builds the activity tree in order: activation, then ifElseActivity1, whose single branch
        /// holds CreateTaskAction under Condition1, then a fault handler for System.Exception that
        /// runs CancelWorkflow and then LogErrorToHistory. ListItemId is seeded with -1, the value
        /// that OnClosed checks against.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            CorrelationToken correlationtoken1 = new CorrelationToken();
            ActivityBind activitybind1 = new ActivityBind();
            ActivityBind activitybind2 = new ActivityBind();
            RuleConditionReference ruleconditionreference1 = new RuleConditionReference();
            CorrelationToken correlationtoken2 = new CorrelationToken();
            ActivityBind activitybind3 = new ActivityBind();
            this.LogErrorToHistory = new LogToHistoryListActivity();
            this.CancelWorkflow = new CodeActivity();
            this.CreateTaskAction = new Microsoft.SharePoint.WorkflowActions.CreateTask();
            this.faultHandlerActivity = new FaultHandlerActivity();
            this.faultHandlersActivity1 = new FaultHandlersActivity();
            this.ifElseBranchActivity1 = new IfElseBranchActivity();
            this.faultHandlersActivity2 = new FaultHandlersActivity();
            this.ifElseActivity1 = new IfElseActivity();
            this.onWorkflowActivatedAction = new OnWorkflowActivated();
            // 
            // LogErrorToHistory
            // 
            this.LogErrorToHistory.Duration = TimeSpan.MinValue;
            this.LogErrorToHistory.EventId = SPWorkflowHistoryEventType.WorkflowError;
            this.LogErrorToHistory.HistoryDescription = "";
            this.LogErrorToHistory.HistoryOutcome = "";
            this.LogErrorToHistory.Name = "LogErrorToHistory";
            this.LogErrorToHistory.OtherData = "";
            this.LogErrorToHistory.UserId = -1;
            this.LogErrorToHistory.MethodInvoking += new EventHandler(this.LogErrorToHistory_MethodInvoking);
            // 
            // CancelWorkflow
            // 
            this.CancelWorkflow.Name = "CancelWorkflow";
            this.CancelWorkflow.ExecuteCode += new EventHandler(this.CancelWorkflow_ExecuteCode);
            // 
            // CreateTaskAction
            // 
            correlationtoken1.Name = "taskToken";
            correlationtoken1.OwnerActivityName = "GeocodeWorkflow";
            this.CreateTaskAction.CorrelationToken = correlationtoken1;
            this.CreateTaskAction.ListItemId = -1;
            this.CreateTaskAction.Name = "CreateTaskAction";
            this.CreateTaskAction.SpecialPermissions = null;
            activitybind1.Name = "GeocodeWorkflow";
            activitybind1.Path = "CreateTaskAction_TaskId";
            activitybind2.Name = "GeocodeWorkflow";
            activitybind2.Path = "CreateTaskAction_TaskProperties";
            this.CreateTaskAction.MethodInvoking += new EventHandler(this.CreateTaskAction_MethodInvoking);
            this.CreateTaskAction.SetBinding(Microsoft.SharePoint.WorkflowActions.CreateTask.TaskIdProperty, activitybind1);
            this.CreateTaskAction.SetBinding(Microsoft.SharePoint.WorkflowActions.CreateTask.TaskPropertiesProperty, activitybind2);
            // 
            // faultHandlerActivity
            // 
            this.faultHandlerActivity.Activities.Add(this.CancelWorkflow);
            this.faultHandlerActivity.Activities.Add(this.LogErrorToHistory);
            this.faultHandlerActivity.FaultType = typeof(System.Exception);
            this.faultHandlerActivity.Name = "faultHandlerActivity";
            // 
            // faultHandlersActivity1
            // 
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";
            // 
            // ifElseBranchActivity1
            // 
            this.ifElseBranchActivity1.Activities.Add(this.CreateTaskAction);
            ruleconditionreference1.ConditionName = "Condition1";
            this.ifElseBranchActivity1.Condition = ruleconditionreference1;
            this.ifElseBranchActivity1.Name = "ifElseBranchActivity1";
            // 
            // faultHandlersActivity2
            // 
            this.faultHandlersActivity2.Activities.Add(this.faultHandlerActivity);
            this.faultHandlersActivity2.Name = "faultHandlersActivity2";
            // 
            // ifElseActivity1
            // 
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity1);
            this.ifElseActivity1.Activities.Add(this.faultHandlersActivity1);
            this.ifElseActivity1.Name = "ifElseActivity1";
            // 
            // onWorkflowActivatedAction
            // 
            correlationtoken2.Name = "workflowToken";
            correlationtoken2.OwnerActivityName = "GeocodeWorkflow";
            this.onWorkflowActivatedAction.CorrelationToken = correlationtoken2;
            this.onWorkflowActivatedAction.EventName = "OnWorkflowActivated";
            this.onWorkflowActivatedAction.Name = "onWorkflowActivatedAction";
            activitybind3.Name = "GeocodeWorkflow";
            activitybind3.Path = "workflowProperties";
            this.onWorkflowActivatedAction.Invoked += new EventHandler<ExternalDataEventArgs>(this.onWorkflowActivatedAction_Invoked);
            this.onWorkflowActivatedAction.SetBinding(OnWorkflowActivated.WorkflowPropertiesProperty, activitybind3);
            // 
            // GeocodeWorkflow
            // 
            this.Activities.Add(this.onWorkflowActivatedAction);
            this.Activities.Add(this.ifElseActivity1);
            this.Activities.Add(this.faultHandlersActivity2);
            this.Name = "GeocodeWorkflow";
            this.CanModifyActivities = false;
        }
    }
}
