// Stand-in for SharePoint's workflow activation event: carries the activation properties to OnWorkflowActivated.
namespace Microsoft.SharePoint.Workflow
{
    using System;
    using System.Workflow.Activities;

    [Serializable]
    public class SPActivationEventArgs : ExternalDataEventArgs
    {
        public SPWorkflowActivationProperties properties;

        public SPActivationEventArgs(Guid instanceId, SPWorkflowActivationProperties properties)
            : base(instanceId)
        {
            this.properties = properties;
        }
    }
}
