// Stand-in for SharePoint's create task activity: an external method call to the host's task service, which
// adds the task item with the properties the workflow fills in MethodInvoking; ListItemId keeps the new item's id.
namespace Microsoft.SharePoint.WorkflowActions
{
    using System;
    using System.Collections.Specialized;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using Microsoft.SharePoint.Workflow;

    public class CreateTask : CallExternalMethodActivity
    {
        public static readonly DependencyProperty TaskIdProperty =
            DependencyProperty.Register("TaskId", typeof(Guid), typeof(CreateTask));

        public static readonly DependencyProperty TaskPropertiesProperty =
            DependencyProperty.Register("TaskProperties", typeof(SPWorkflowTaskProperties), typeof(CreateTask));

        public CreateTask()
        {
            ListItemId = -1;
        }

        public int ListItemId { get; set; }

        public HybridDictionary SpecialPermissions { get; set; }

        public Guid TaskId
        {
            get { return (Guid)GetValue(TaskIdProperty); }
            set { SetValue(TaskIdProperty, value); }
        }

        public SPWorkflowTaskProperties TaskProperties
        {
            get { return (SPWorkflowTaskProperties)GetValue(TaskPropertiesProperty); }
            set { SetValue(TaskPropertiesProperty, value); }
        }
    }
}
