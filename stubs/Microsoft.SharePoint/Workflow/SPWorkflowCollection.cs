// Stand-in for the workflow instances of an item or web (in-memory farm).
namespace Microsoft.SharePoint.Workflow
{
    using System.Collections;
    using System.Collections.Generic;

    public class SPWorkflowCollection : IEnumerable
    {
        private readonly List<SPWorkflow> workflows;

        internal SPWorkflowCollection(List<SPWorkflow> workflows)
        {
            this.workflows = workflows;
        }

        public int Count
        {
            get { return workflows.Count; }
        }

        public SPWorkflow this[int index]
        {
            get { return workflows[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return workflows.GetEnumerator();
        }
    }
}
