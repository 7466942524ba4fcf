// Stand-in for SharePoint's history log activity: writes one entry (description, outcome, event kind) to the
// workflow's history, after MethodInvoking lets the workflow fill it in.
namespace Microsoft.SharePoint.WorkflowActions
{
    using System;
    using System.Workflow.ComponentModel;
    using Microsoft.SharePoint.Workflow;

    public class LogToHistoryListActivity : Activity
    {
        public event EventHandler MethodInvoking;

        public TimeSpan Duration { get; set; }

        public SPWorkflowHistoryEventType EventId { get; set; }

        public string HistoryDescription { get; set; }

        public string HistoryOutcome { get; set; }

        public string OtherData { get; set; }

        public int UserId { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            EventHandler handler = MethodInvoking;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1} {2}", EventId, HistoryDescription, HistoryOutcome));
            return ActivityExecutionStatus.Closed;
        }
    }
}
