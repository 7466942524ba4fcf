// Stand-in for a workflow instance (in-memory farm): started from an association on an item or, for a site
// workflow, on a web. The farm does not run workflow code (WF3 does not run here); the instance keeps its
// activation properties so a host can run the workflow's activation itself.
namespace Microsoft.SharePoint.Workflow
{
    using System;

    public class SPWorkflow
    {
        internal SPWorkflow(SPWorkflowAssociation association, SPWorkflowActivationProperties properties)
        {
            InstanceId = Guid.NewGuid();
            ParentAssociation = association;
            ActivationProperties = properties;
            InternalState = SPWorkflowState.Running;
            Created = DateTime.Now;
        }

        public Guid InstanceId { get; }

        public SPWorkflowAssociation ParentAssociation { get; }

        public SPWorkflowState InternalState { get; internal set; }

        public bool IsCompleted
        {
            get { return (InternalState & (SPWorkflowState.Completed | SPWorkflowState.Cancelled | SPWorkflowState.Terminated)) != 0; }
        }

        public DateTime Created { get; }

        /// <summary>
        /// What the workflow's activation receives (not a SharePoint member; the host reads it).
        /// </summary>
        public SPWorkflowActivationProperties ActivationProperties { get; }
    }
}
