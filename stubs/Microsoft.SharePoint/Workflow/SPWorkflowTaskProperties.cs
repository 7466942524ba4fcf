// Stand-in for SharePoint's workflow task properties: the values a workflow gives the task it creates.
namespace Microsoft.SharePoint.Workflow
{
    using System;

    [Serializable]
    public class SPWorkflowTaskProperties
    {
        public string AssignedTo { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public float PercentComplete { get; set; }

        public DateTime DueDate { get; set; }
    }
}
