// Stand-in for a list item (in-memory farm). An item read from a list sees the stored row; values set on it are
// kept apart until Update (or SystemUpdate) saves them through the list, which raises the item events. Values are
// read and written by internal, display or static field name, or by field id; an unknown field throws as in
// SharePoint.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPListItem : SPItem
    {
        internal readonly Dictionary<string, object> Pending = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Hashtable properties = new Hashtable();

        internal SPListItem(SPList list, SPItemRow row)
        {
            ParentList = list;
            Row = row;
            LoadedVersion = row.Version;
        }

        // A new item, saved into the folder on its first Update.
        internal SPListItem(SPList list, SPFolder folder)
        {
            ParentList = list;
            NewItemFolder = folder;
        }

        internal SPItemRow Row { get; set; }

        internal int LoadedVersion { get; set; }

        internal SPFolder NewItemFolder { get; }

        internal SPFile PendingFile { get; set; }

        internal bool IsStored { get { return Row != null; } }

        public override int ID { get { return Row == null ? 0 : Row.Id; } }

        public Guid UniqueId { get { return Row == null ? Guid.Empty : Row.UniqueId; } }

        public SPList ParentList { get; }

        public SPWeb Web { get { return ParentList.ParentWeb; } }

        public SPFieldCollection Fields { get { return ParentList.Fields; } }

        public Microsoft.SharePoint.Workflow.SPWorkflowCollection Workflows { get { return new Microsoft.SharePoint.Workflow.SPWorkflowCollection(Microsoft.SharePoint.Workflow.SPWorkflowManager.Of(UniqueId)); } }

        public string Title { get { return this["Title"] as string; } }

        public string Name
        {
            get
            {
                if (ParentList.Fields.Find("FileLeafRef") != null && ParentList.Fields.Find("FileLeafRef").InternalName == "FileLeafRef")
                    return this["FileLeafRef"] as string;
                return ID + "_.000";
            }
        }

        public string DisplayName { get { return Title ?? Name; } }

        public string Url
        {
            get
            {
                SPFolder folder = Row != null ? Row.ParentFolder : NewItemFolder;
                return (folder ?? ParentList.RootFolder).Url + "/" + Name;
            }
        }

        public SPFile File { get { return Row == null ? null : Row.File; } }

        public SPFolder Folder { get { return Row == null ? null : Row.Folder; } }

        /// <summary>
        /// For an item with no file, the property bag is a fresh hashtable held by this item object
        /// alone, so another item object for the same row does not see its values, unlike
        /// SharePoint, where Update saves the item's property bag.
        /// </summary>
        public Hashtable Properties { get { return File != null ? File.Properties : properties; } }

        private SPField FieldOf(string fieldName)
        {
            SPField field = ParentList.Fields.Find(fieldName);
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range. (field " + fieldName + " of list " + ParentList.Title + ")");
            return field;
        }

        private object Read(SPField field)
        {
            if (field.InternalName == "ID")
                return ID;
            if (field.InternalName == "LinkTitle")
                return this["Title"];
            object value;
            if (Pending.TryGetValue(field.InternalName, out value))
                return value;
            if (Row != null && Row.Values.TryGetValue(field.InternalName, out value))
                return value;
            return null;
        }

        public override object this[string fieldName]
        {
            get { return Read(FieldOf(fieldName)); }
            set
            {
                SPField field = FieldOf(fieldName);
                Pending[field.InternalName] = field.ToStored(value);
            }
        }

        public object this[Guid fieldId]
        {
            get { return Read(ParentList.Fields[fieldId]); }
            set
            {
                SPField field = ParentList.Fields[fieldId];
                Pending[field.InternalName] = field.ToStored(value);
            }
        }

        public object this[int index]
        {
            get { return Read(ParentList.Fields[index]); }
            set
            {
                SPField field = ParentList.Fields[index];
                Pending[field.InternalName] = field.ToStored(value);
            }
        }

        public override void Update()
        {
            ParentList.SaveItem(this, false);
        }

        public void SystemUpdate()
        {
            ParentList.SaveItem(this, true);
        }

        /// <summary>
        /// incrementListItemVersion is ignored in this stub and both overloads save alike, unlike
        /// SharePoint, where passing false saves without raising the item's version.
        /// </summary>
        public void SystemUpdate(bool incrementListItemVersion)
        {
            ParentList.SaveItem(this, true);
        }

        public override void Delete()
        {
            ParentList.DeleteItem(this);
        }
    }
}
