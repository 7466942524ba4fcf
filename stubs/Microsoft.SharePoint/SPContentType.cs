// Stand-in for a content type (in-memory farm): name, id, parent and the field links it holds.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPContentType
    {
        internal readonly List<SPFieldLink> LinkStore = new List<SPFieldLink>();
        internal readonly List<Microsoft.SharePoint.Workflow.SPWorkflowAssociation> AssociationStore = new List<Microsoft.SharePoint.Workflow.SPWorkflowAssociation>();

        internal SPContentType(SPContentTypeId id, string name, SPWeb web)
        {
            Id = id;
            Name = name;
            ParentWeb = web;
        }

        public SPContentType(SPContentType parentContentType, SPContentTypeCollection parentCollection, string name)
        {
            Parent = parentContentType;
            Id = new SPContentTypeId(parentContentType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant());
            Name = name;
            ParentWeb = parentCollection.Web;
            ParentList = parentCollection.List;
            LinkStore.AddRange(parentContentType.LinkStore);
        }

        public SPContentTypeId Id { get; internal set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Group { get; set; }

        public bool Hidden { get; set; }

        public SPContentType Parent { get; private set; }

        public SPWeb ParentWeb { get; }

        public SPList ParentList { get; private set; }

        public SPFieldLinkCollection FieldLinks { get { return new SPFieldLinkCollection(LinkStore); } }

        public Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return new Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection(AssociationStore, ParentWeb, ParentList); }
        }

        // Gives the content types that inherit from this one (in the web's lists) the associations they lack.
        public void UpdateWorkflowAssociationsOnChildren(bool generateFullChangeList)
        {
            foreach (SPList list in ParentWeb.ListStore)
            {
                foreach (SPContentType child in list.ContentTypeStore)
                {
                    if (child == this || !child.Id.ToString().StartsWith(Id.ToString(), StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (Microsoft.SharePoint.Workflow.SPWorkflowAssociation association in AssociationStore)
                    {
                        if (!child.AssociationStore.Contains(association))
                            child.AssociationStore.Add(association);
                    }
                }
            }
        }

        /// <summary>
        /// Empty in this stub, as every change is already held in memory; in SharePoint, Update
        /// writes the content type's changes to the content database.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// updateChildren is ignored here; in SharePoint, passing true also pushes the changes down
        /// to the content types that inherit from this one.
        /// </summary>
        public void Update(bool updateChildren)
        {
        }

        public void Delete()
        {
            if (ParentList != null)
                ParentList.ContentTypeStore.Remove(this);
            else
                ParentWeb.ContentTypeStore.Remove(this);
        }

        // The list's own copy of a site content type.
        internal SPContentType CopyFor(SPList list)
        {
            SPContentType copy = new SPContentType(new SPContentTypeId(Id + "00" + list.ID.ToString("N").ToUpperInvariant()), Name, list.ParentWeb);
            copy.Parent = this;
            copy.ParentList = list;
            copy.Group = Group;
            copy.Description = Description;
            copy.LinkStore.AddRange(LinkStore);
            return copy;
        }
    }
}
