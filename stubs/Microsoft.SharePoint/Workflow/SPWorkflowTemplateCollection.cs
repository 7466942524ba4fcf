// Stand-in for the workflow templates available on a web (in-memory farm).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowTemplateCollection : IEnumerable
    {
        private readonly List<SPWorkflowTemplate> store = new List<SPWorkflowTemplate>();

        internal SPWorkflowTemplateCollection()
        {
        }

        public int Count { get { return store.Count; } }

        public SPWorkflowTemplate this[Guid id] { get { return store.FirstOrDefault(t => t.Id == id); } }

        public SPWorkflowTemplate this[int index] { get { return store[index]; } }

        public SPWorkflowTemplate GetTemplateByBaseID(Guid baseId)
        {
            return store.FirstOrDefault(t => t.BaseId == baseId);
        }

        // For the host: installs a template, as a feature's workflow element does.
        public void Add(SPWorkflowTemplate template)
        {
            store.Add(template);
        }

        public IEnumerator GetEnumerator()
        {
            return store.ToList().GetEnumerator();
        }
    }
}
