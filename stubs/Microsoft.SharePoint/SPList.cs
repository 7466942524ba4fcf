// Stand-in for a SharePoint list (in-memory farm): keeps its rows, fields, views, folders, content types, workflow
// associations and event receivers. Item adds, updates and deletes go through SaveItem/DeleteItem, which raise the
// receivers registered on the list (ItemAdding/ItemAdded, ItemUpdating/ItemUpdated, ItemDeleting/ItemDeleted).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPList
    {
        internal readonly List<SPItemRow> RowStore = new List<SPItemRow>();
        internal readonly List<SPView> ViewStore = new List<SPView>();
        internal readonly List<SPContentType> ContentTypeStore = new List<SPContentType>();
        internal readonly List<SPWorkflowAssociation> AssociationStore = new List<SPWorkflowAssociation>();
        internal readonly List<SPEventReceiverDefinition> ReceiverStore = new List<SPEventReceiverDefinition>();
        private int nextId = 1;

        internal SPList(SPWeb web, string title, string description, SPListTemplateType template, SPFolder rootFolder)
        {
            ParentWeb = web;
            Title = title;
            Description = description;
            BaseTemplate = template;
            ID = Guid.NewGuid();
            Created = DateTime.UtcNow;
            RootFolder = rootFolder;
            rootFolder.List = this;
            Fields = new SPFieldCollection(this, web);
            AddBuiltInFields();
            SPView all = new SPView(this, "All Items", true);
            ViewStore.Add(all);
            foreach (string name in BaseType == SPBaseType.DocumentLibrary ? new[] { "FileLeafRef", "Modified", "Editor" } : new[] { "LinkTitle" })
                all.ViewFields.Add(name);
            ContentTypeStore.Add(web.AvailableContentTypes[BaseType == SPBaseType.DocumentLibrary ? "Document" : "Item"].CopyFor(this));
        }

        internal static bool IsLibrary(SPListTemplateType template)
        {
            return template == SPListTemplateType.DocumentLibrary || template == SPListTemplateType.WebPartCatalog
                   || template == SPListTemplateType.PictureLibrary || template == SPListTemplateType.WebPageLibrary
                   || template == SPListTemplateType.MasterPageCatalog || template == SPListTemplateType.ListTemplateCatalog
                   || template == SPListTemplateType.WebTemplateCatalog || template == SPListTemplateType.XMLForm;
        }

        private void AddBuiltInFields()
        {
            AddBuiltIn(new SPFieldNumber(Fields, "Counter", "ID"), "ID", SPBuiltInFieldId.ID).ReadOnlyField = true;
            AddBuiltIn(new SPFieldText(Fields, "Text", "Title"), "Title", SPBuiltInFieldId.Title).Required = BaseType != SPBaseType.DocumentLibrary;
            AddBuiltIn(new SPFieldDateTime(Fields, "DateTime", "Created"), "Created", SPBuiltInFieldId.Created).ReadOnlyField = true;
            AddBuiltIn(new SPFieldDateTime(Fields, "DateTime", "Modified"), "Modified", SPBuiltInFieldId.Modified).ReadOnlyField = true;
            AddBuiltIn(new SPFieldUser(Fields, "User", "Created By"), "Author", SPBuiltInFieldId.Author).ReadOnlyField = true;
            AddBuiltIn(new SPFieldUser(Fields, "User", "Modified By"), "Editor", SPBuiltInFieldId.Editor).ReadOnlyField = true;
            AddBuiltIn(new SPField(Fields, "Computed", "Content Type"), "ContentType", SPBuiltInFieldId.ContentType);
            if (BaseType == SPBaseType.DocumentLibrary)
                AddBuiltIn(new SPFieldText(Fields, "File", "Name"), "FileLeafRef", SPBuiltInFieldId.FileLeafRef);
            else
                Fields.AddInternal(new SPField(Fields, "Computed", "Title"), "LinkTitle").ReadOnlyField = true;
            switch (BaseTemplate)
            {
                case SPListTemplateType.UserInformation:
                    Fields.AddInternal(new SPFieldText(Fields, "Text", "Account"), "Name");
                    Fields.AddInternal(new SPFieldText(Fields, "Text", "Work e-mail"), "EMail");
                    break;
                case SPListTemplateType.WebPartCatalog:
                    Fields.AddInternal(new SPFieldText(Fields, "Text", "Group"), "Group");
                    break;
                case SPListTemplateType.Tasks:
                    Fields.AddInternal(new SPFieldText(Fields, "Text", "Status"), "Status");
                    Fields.AddInternal(new SPFieldUser(Fields, "User", "Assigned To"), "AssignedTo");
                    break;
            }
        }

        private SPField AddBuiltIn(SPField field, string name, Guid id)
        {
            field.SetAttr("ID", "{" + id + "}");
            return Fields.AddInternal(field, name);
        }

        public Guid ID { get; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool Hidden { get; set; }

        public bool EnableMinorVersions { get; set; }

        public bool EnableModeration { get; set; }

        public DraftVisibilityType DraftVersionVisibility { get; set; }

        public Guid DefaultContentApprovalWorkflowId { get; set; }

        public bool ContentTypesEnabled { get; set; }

        public DateTime Created { get; }

        public SPListTemplateType BaseTemplate { get; }

        public SPBaseType BaseType { get { return IsLibrary(BaseTemplate) ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; } }

        public SPWeb ParentWeb { get; }

        public SPFolder RootFolder { get; }

        public SPFieldCollection Fields { get; }

        public SPViewCollection Views { get { return new SPViewCollection(this); } }

        public SPView DefaultView { get { return ViewStore.FirstOrDefault(v => v.DefaultView); } }

        public string DefaultViewUrl { get { return DefaultView == null ? null : DefaultView.ServerRelativeUrl; } }

        public SPContentTypeCollection ContentTypes { get { return new SPContentTypeCollection(ContentTypeStore, ParentWeb, this); } }

        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(ReceiverStore, this); } }

        public SPWorkflowAssociationCollection WorkflowAssociations { get { return new SPWorkflowAssociationCollection(AssociationStore, ParentWeb, this); } }

        /// <summary>
        /// This count leaves out folder rows, whereas SharePoint's ItemCount counts folders as well
        /// as items.
        /// </summary>
        public int ItemCount { get { return RowStore.Count(r => r.Folder == null); } }

        // Every item in every folder of the list, folders left out.
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, RowStore.Where(r => r.Folder == null).ToList()); }
        }

        public SPListItemCollection Folders
        {
            get { return new SPListItemCollection(this, RowStore.Where(r => r.Folder != null).ToList()); }
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            // Folder rows are never returned here, and with no query folder the items of every
            // subfolder are returned; SharePoint's default query scope gives only the files and
            // folders directly in the root folder, or in the query's folder.
            IEnumerable<SPItemRow> rows = RowStore.Where(r => r.Folder == null);
            if (query.Folder != null)
                rows = rows.Where(r => r.ParentFolder == query.Folder);
            rows = SPCaml.Apply(this, query.Query, rows);
            if (query.RowLimit > 0)
                rows = rows.Take((int)query.RowLimit);
            return new SPListItemCollection(this, rows.ToList());
        }

        public SPListItem GetItemById(int id)
        {
            SPItemRow row = RowStore.FirstOrDefault(r => r.Id == id);
            if (row == null)
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return new SPListItem(this, row);
        }

        /// <summary>
        /// Empty in this stub: changes to properties such as Title or Hidden take effect at once,
        /// whereas SharePoint's SPList.Update saves them to the server.
        /// </summary>
        public void Update()
        {
        }

        public void Delete()
        {
            SPListEventProperties props = new SPListEventProperties(ParentWeb, this, SPEventReceiverType.ListDeleting);
            SPEventReceiverDefinition.Raise(ListReceivers(), SPEventReceiverType.ListDeleting, props);
            ParentWeb.ListStore.Remove(this);
            if (RootFolder.ParentFolder != null)
                RootFolder.ParentFolder.FolderStore.Remove(RootFolder);
            SPListEventProperties after = new SPListEventProperties(ParentWeb, this, SPEventReceiverType.ListDeleted);
            SPEventReceiverDefinition.Raise(ListReceivers(), SPEventReceiverType.ListDeleted, after);
        }

        private IEnumerable<SPEventReceiverDefinition> ListReceivers()
        {
            return ReceiverStore.Concat(ParentWeb.ReceiverStore).ToList();
        }

        internal SPItemRow NewRow(SPFolder parentFolder)
        {
            SPItemRow row = new SPItemRow { Id = nextId++, ParentFolder = parentFolder };
            DateTime now = DateTime.Now;
            row.Values["Created"] = now;
            row.Values["Modified"] = now;
            string user = Fields.Find("Author").ToStored(ParentWeb.CurrentUser) as string;
            row.Values["Author"] = user;
            row.Values["Editor"] = user;
            RowStore.Add(row);
            return row;
        }

        // Adds an item with a given id (the user information list keys its items by user id).
        internal SPListItem AddItemWithId(int id)
        {
            SPItemRow row = new SPItemRow { Id = id, ParentFolder = RootFolder };
            nextId = Math.Max(nextId, id + 1);
            RowStore.Add(row);
            return new SPListItem(this, row);
        }

        internal static string AsEventString(object value)
        {
            if (value == null)
                return null;
            if (value is DateTime)
                return ((DateTime)value).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // Saves an item: raises the -ing event (whose receivers may change AfterProperties or cancel), keeps the
        // values, then raises the -ed event. Throws the save-conflict SPException when the stored row changed
        // since the item was read.
        internal void SaveItem(SPListItem item, bool systemUpdate)
        {
            bool adding = item.Row == null;
            if (!adding && !RowStore.Contains(item.Row))
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            if (!adding && item.Row.Version != item.LoadedVersion)
                throw new SPException("Save Conflict. Your changes conflict with those made concurrently by another user.", -2130575305);

            Dictionary<string, object> after = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (!adding)
            {
                foreach (KeyValuePair<string, object> kv in item.Row.Values)
                    after[kv.Key] = kv.Value;
            }
            foreach (KeyValuePair<string, object> kv in item.Pending)
                after[kv.Key] = kv.Value;

            SPItemEventProperties ing = new SPItemEventProperties(this, adding ? null : item, adding ? SPEventReceiverType.ItemAdding : SPEventReceiverType.ItemUpdating);
            Dictionary<string, string> offered = after.ToDictionary(kv => kv.Key, kv => AsEventString(kv.Value), StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> kv in offered)
                ing.AfterProperties[kv.Key] = kv.Value;
            // Only receivers registered on the list run for item events here; SharePoint also runs
            // item event receivers registered on the parent web.
            SPEventReceiverDefinition.Raise(ReceiverStore, ing.EventType, ing);
            foreach (DictionaryEntry entry in ing.AfterProperties)
            {
                string key = (string)entry.Key;
                string value = entry.Value as string;
                string before;
                offered.TryGetValue(key, out before);
                SPField field = Fields.Find(key);
                if (field != null && !string.Equals(before, value, StringComparison.Ordinal))
                    item.Pending[field.InternalName] = field.ToStored(value);
            }

            SPItemRow row = item.Row;
            if (adding)
            {
                row = NewRow(item.NewItemFolder ?? RootFolder);
                item.Row = row;
                if (item.PendingFile != null)
                {
                    row.File = item.PendingFile;
                    item.PendingFile.Row = row;
                }
            }
            else if (!systemUpdate)
            {
                if (!item.Pending.ContainsKey("Modified"))
                    row.Values["Modified"] = DateTime.Now;
                if (!item.Pending.ContainsKey("Editor"))
                    row.Values["Editor"] = Fields.Find("Editor").ToStored(ParentWeb.CurrentUser);
            }
            foreach (KeyValuePair<string, object> kv in item.Pending)
                row.Values[kv.Key] = kv.Value;
            if (row.File != null && row.Values.ContainsKey("FileLeafRef") && row.Values["FileLeafRef"] as string != row.File.Name)
                row.File.Rename((string)row.Values["FileLeafRef"]);
            item.Pending.Clear();
            row.Version++;
            item.LoadedVersion = row.Version;

            SPItemEventProperties ed = new SPItemEventProperties(this, new SPListItem(this, row), adding ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated);
            foreach (KeyValuePair<string, object> kv in row.Values)
                ed.AfterProperties[kv.Key] = AsEventString(kv.Value);
            SPEventReceiverDefinition.Raise(ReceiverStore, ed.EventType, ed);
        }

        internal void DeleteItem(SPListItem item)
        {
            if (item.Row == null || !RowStore.Contains(item.Row))
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            SPItemEventProperties ing = new SPItemEventProperties(this, item, SPEventReceiverType.ItemDeleting);
            // As in SaveItem, item receivers registered on the parent web are skipped here, unlike
            // in SharePoint.
            SPEventReceiverDefinition.Raise(ReceiverStore, ing.EventType, ing);
            SPItemRow row = item.Row;
            if (row.Folder != null)
                row.Folder.Delete();
            if (row.File != null && row.ParentFolder != null)
                row.ParentFolder.FileStore.Remove(row.File);
            RowStore.Remove(row);
            SPItemEventProperties ed = new SPItemEventProperties(this, null, SPEventReceiverType.ItemDeleted);
            SPEventReceiverDefinition.Raise(ReceiverStore, ed.EventType, ed);
        }
    }
}
