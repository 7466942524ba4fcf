// Stand-in for a workflow association (in-memory farm): a template bound to a web or list with its task and
// history lists and its association data.
using System;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowAssociation
    {
        private SPWorkflowAssociation(SPWorkflowTemplate template, string name)
        {
            BaseTemplate = template;
            Name = name;
            Id = Guid.NewGuid();
            Enabled = true;
            AssociationData = template.AssociationData;
        }

        public static SPWorkflowAssociation CreateWebAssociation(SPWorkflowTemplate template, string name, SPList taskList, SPList historyList)
        {
            SPWorkflowAssociation association = new SPWorkflowAssociation(template, name);
            association.TaskListTitle = taskList == null ? null : taskList.Title;
            association.HistoryListTitle = historyList == null ? null : historyList.Title;
            association.TaskListId = taskList == null ? Guid.Empty : taskList.ID;
            return association;
        }

        public static SPWorkflowAssociation CreateListAssociation(SPWorkflowTemplate template, string name, SPList taskList, SPList historyList)
        {
            return CreateWebAssociation(template, name, taskList, historyList);
        }

        public static SPWorkflowAssociation CreateListContentTypeAssociation(SPWorkflowTemplate template, string name, SPList taskList, SPList historyList)
        {
            return CreateWebAssociation(template, name, taskList, historyList);
        }

        // A site content type names its task and history lists by title; each list using it resolves them.
        public static SPWorkflowAssociation CreateWebContentTypeAssociation(SPWorkflowTemplate template, string name, string taskListTitle, string historyListTitle)
        {
            SPWorkflowAssociation association = new SPWorkflowAssociation(template, name);
            association.TaskListTitle = taskListTitle;
            association.HistoryListTitle = historyListTitle;
            return association;
        }

        public void SetTaskList(SPList list)
        {
            TaskListId = list.ID;
            TaskListTitle = list.Title;
        }

        public void SetHistoryList(SPList list)
        {
            // Only the title is kept here; this stub has no HistoryListId, which SharePoint's
            // association also has and sets from the history list.
            HistoryListTitle = list.Title;
        }

        public bool LockItem { get; set; }

        public bool ContentTypePushDown { get; set; }

        public SPBasePermissions PermissionsManual { get; set; }

        public Guid Id { get; }

        public string Name { get; set; }

        public SPWorkflowTemplate BaseTemplate { get; }

        public Guid BaseId { get { return BaseTemplate.BaseId; } }

        public bool AllowManual { get; set; }

        public bool AutoStartCreate { get; set; }

        public bool AutoStartChange { get; set; }

        public bool Enabled { get; set; }

        public string AssociationData { get; set; }

        public string TaskListTitle { get; set; }

        public string HistoryListTitle { get; set; }

        public Guid TaskListId { get; private set; }

        public SPList ParentList { get; internal set; }

        public SPWeb ParentWeb { get; internal set; }
    }
}
