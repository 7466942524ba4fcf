// Stand-in for SharePoint's options of starting a workflow.
namespace Microsoft.SharePoint.Workflow
{
    public enum SPWorkflowRunOptions
    {
        Synchronous = 0,
        Asynchronous = 1,
        SynchronousAllowPostpone = 2
    }
}
