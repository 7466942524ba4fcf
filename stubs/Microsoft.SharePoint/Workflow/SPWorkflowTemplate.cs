// Stand-in for a workflow template (in-memory farm): what a feature's workflow element installs; a host adds it to
// SPWeb.WorkflowTemplates.
using System;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowTemplate
    {
        public SPWorkflowTemplate(Guid baseId, string name)
        {
            Id = baseId;
            BaseId = baseId;
            Name = name;
        }

        public Guid Id { get; }

        public Guid BaseId { get; }

        public string Name { get; }

        public string Description { get; set; }

        public string AssociationUrl { get; set; }

        public string AssociationData { get; set; }
    }
}
