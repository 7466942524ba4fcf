// Stand-in for SharePoint's workflow manager (in-memory farm): starts workflow instances on items and webs and
// cancels them. The instances are kept per item and per web; their code is not run here (see SPWorkflow).
namespace Microsoft.SharePoint.Workflow
{
    using System;
    using System.Collections.Generic;

    public class SPWorkflowManager
    {
        /// <summary>
        /// This is static, so it is shared by every manager of every site and is never emptied. It
        /// is keyed by an item's UniqueId or a web's ID, whereas SharePoint keeps workflow
        /// instances in the content database.
        /// </summary>
        private static readonly Dictionary<Guid, List<SPWorkflow>> instances = new Dictionary<Guid, List<SPWorkflow>>();
        private readonly SPSite site;

        internal SPWorkflowManager(SPSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// Starts a list workflow on the item.
        /// </summary>
        public SPWorkflow StartWorkflow(SPListItem item, SPWorkflowAssociation association, string eventData, bool isAutoStart)
        {
            var properties = new SPWorkflowActivationProperties
            {
                Site = site,
                Web = item.ParentList.ParentWeb,
                Item = item,
                AssociationData = association.AssociationData,
                InitiationData = eventData,
                Originator = SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null ? SPContext.Current.Web.CurrentUser.LoginName : null
            };
            return start(item.UniqueId, association, properties);
        }

        /// <summary>
        /// Starts a workflow; a null context starts a site workflow on the association's web.
        /// </summary>
        public SPWorkflow StartWorkflow(object context, SPWorkflowAssociation association, string eventData, SPWorkflowRunOptions runOptions)
        {
            var item = context as SPListItem;
            if (item != null)
            {
                return StartWorkflow(item, association, eventData, false);
            }
            SPWeb web = association.ParentWeb ?? site.RootWeb;
            var properties = new SPWorkflowActivationProperties
            {
                Site = site,
                Web = web,
                AssociationData = association.AssociationData,
                InitiationData = eventData,
                Originator = web.CurrentUser != null ? web.CurrentUser.LoginName : null
            };
            return start(web.ID, association, properties);
        }

        public static void CancelWorkflow(SPWorkflow workflow)
        {
            // This only marks the instance Cancelled, which makes IsCompleted true; SharePoint
            // also stops the running workflow.
            workflow.InternalState = SPWorkflowState.Cancelled;
        }

        internal static List<SPWorkflow> Of(Guid ownerId)
        {
            lock (instances)
            {
                List<SPWorkflow> list;
                if (!instances.TryGetValue(ownerId, out list))
                {
                    list = new List<SPWorkflow>();
                    instances.Add(ownerId, list);
                }
                return list;
            }
        }

        private static SPWorkflow start(Guid ownerId, SPWorkflowAssociation association, SPWorkflowActivationProperties properties)
        {
            var workflow = new SPWorkflow(association, properties);
            properties.WorkflowId = workflow.InstanceId;
            List<SPWorkflow> list = Of(ownerId);
            lock (list)
            {
                list.Add(workflow);
            }
            return workflow;
        }
    }
}
