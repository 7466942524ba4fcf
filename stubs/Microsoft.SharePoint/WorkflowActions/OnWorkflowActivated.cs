// Stand-in for SharePoint's workflow activation activity: the first activity of a SharePoint workflow, which
// receives the workflow id and activation properties.
namespace Microsoft.SharePoint.WorkflowActions
{
    using System;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using Microsoft.SharePoint.Workflow;

    /// <summary>
    /// Unlike SharePoint's activity, this stub sets no InterfaceType or EventName of its own, so
    /// both must come from the workflow's markup.
    /// </summary>
    public class OnWorkflowActivated : HandleExternalEventActivity
    {
        public static readonly DependencyProperty WorkflowIdProperty =
            DependencyProperty.Register("WorkflowId", typeof(Guid), typeof(OnWorkflowActivated));

        public static readonly DependencyProperty WorkflowPropertiesProperty =
            DependencyProperty.Register("WorkflowProperties", typeof(SPWorkflowActivationProperties), typeof(OnWorkflowActivated));

        public Guid WorkflowId
        {
            get { return (Guid)GetValue(WorkflowIdProperty); }
            set { SetValue(WorkflowIdProperty, value); }
        }

        public SPWorkflowActivationProperties WorkflowProperties
        {
            get { return (SPWorkflowActivationProperties)GetValue(WorkflowPropertiesProperty); }
            set { SetValue(WorkflowPropertiesProperty, value); }
        }

        protected override void OnInvoked(EventArgs e)
        {
            var activation = e as SPActivationEventArgs;
            if (activation != null)
            {
                WorkflowProperties = activation.properties;
                WorkflowId = activation.InstanceId;
            }
            base.OnInvoked(e);
        }
    }
}
