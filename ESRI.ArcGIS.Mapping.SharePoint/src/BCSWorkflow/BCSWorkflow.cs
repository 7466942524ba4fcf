/*
 * A SharePoint sequential workflow with one activity. When SharePoint activates it,
 * OnWorkflowActivated binds the workflow id and activation properties into the public fields, and
 * the Invoked handler passes those properties to BCSWorkflowHelper.InvokeWorkflow.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.BCSWorkflow {
    using System;
    using System.ComponentModel.Design;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.ComponentModel.Serialization;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;
    using System.Workflow.Runtime;
    using System.Workflow.Activities;
    using System.Workflow.Activities.Rules;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.SharePoint.WorkflowActions;

    public sealed class BCSWorkflow : SequentialWorkflowActivity
    {
        private OnWorkflowActivated onWorkflowActivated1;

        public BCSWorkflow()
        {
            this.InitializeComponent();
        }

        public Guid workflowId = default(System.Guid);
        /// <summary>
        /// Overwritten at activation through the WorkflowProperties binding in InitializeComponent,
        /// so the handler receives the activated item's properties and not this empty instance.
        /// </summary>
        public SPWorkflowActivationProperties workflowProperties = new SPWorkflowActivationProperties();

        private void onWorkflowActivated1_Invoked(object sender, ExternalDataEventArgs e)
        {
            WebParts.BCSWorkflowHelper.InvokeWorkflow(workflowProperties);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            ActivityBind activitybind1 = new ActivityBind();
            CorrelationToken correlationtoken1 = new CorrelationToken();
            ActivityBind activitybind2 = new ActivityBind();
            this.onWorkflowActivated1 = new OnWorkflowActivated();
            activitybind1.Name = "BCSWorkflow";
            activitybind1.Path = "workflowId";
            correlationtoken1.Name = "workflowToken";
            correlationtoken1.OwnerActivityName = "BCSWorkflow";
            this.onWorkflowActivated1.CorrelationToken = correlationtoken1;
            this.onWorkflowActivated1.EventName = "OnWorkflowActivated";
            this.onWorkflowActivated1.Name = "onWorkflowActivated1";
            activitybind2.Name = "BCSWorkflow";
            activitybind2.Path = "workflowProperties";
            this.onWorkflowActivated1.Invoked += new EventHandler<ExternalDataEventArgs>(this.onWorkflowActivated1_Invoked);
            this.onWorkflowActivated1.SetBinding(OnWorkflowActivated.WorkflowIdProperty, activitybind1);
            this.onWorkflowActivated1.SetBinding(OnWorkflowActivated.WorkflowPropertiesProperty, activitybind2);
            this.Activities.Add(this.onWorkflowActivated1);
            this.Name = "BCSWorkflow";
            this.CanModifyActivities = false;
        }
    }
}
