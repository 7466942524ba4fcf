// Stand-in for SharePoint's workflow activation properties: what a started workflow instance is given (its
// site, web, list item, association and initiation data, and who started it).
namespace Microsoft.SharePoint.Workflow
{
    using System;

    [Serializable]
    public class SPWorkflowActivationProperties
    {
        public string Originator { get; set; }

        public string AssociationData { get; set; }

        public string InitiationData { get; set; }

        public Guid WorkflowId { get; set; }

        [NonSerialized] private SPSite site;
        [NonSerialized] private SPWeb web;
        [NonSerialized] private SPListItem item;

        public SPSite Site { get { return site; } set { site = value; } }

        public SPWeb Web { get { return web; } set { web = value; } }

        public SPListItem Item { get { return item; } set { item = value; } }
    }
}
