// Stand-in for a SharePoint list in the client object model: its values, fields, root folder, views and item queries.
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Values are null or default here until a query reads them, where the client library throws
    /// for properties not loaded.
    /// </summary>
    public class List : ClientObject
    {
        private readonly Func<SPList> resolve;
        private FieldCollection fields;
        private Folder rootFolder;
        private ViewCollection views;

        internal List(ClientContext context, Func<SPList> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        internal SPList ServerObject
        {
            get { return resolve(); }
        }

        public Guid Id { get; private set; }

        public string Title { get; private set; }

        public BaseType BaseType { get; private set; }

        public string DefaultViewUrl { get; private set; }

        public string DefaultDisplayFormUrl { get; private set; }

        /// <summary>
        /// The list's fields; they are read with the list and whenever they are loaded themselves.
        /// </summary>
        public FieldCollection Fields
        {
            get
            {
                if (fields == null)
                    fields = new FieldCollection(Context, this);
                return fields;
            }
        }

        public Folder RootFolder
        {
            get
            {
                if (rootFolder == null)
                    rootFolder = new Folder(Context, () => ServerObject.RootFolder);
                return rootFolder;
            }
        }

        public ViewCollection Views
        {
            get
            {
                if (views == null)
                    views = new ViewCollection(Context, this);
                return views;
            }
        }

        public View GetView(Guid viewGuid)
        {
            return new View(Context, () => ServerObject.Views[viewGuid]);
        }

        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(Context, this, query);
        }

        internal override void Retrieve()
        {
            SPList list = ServerObject;
            Id = list.ID;
            Title = list.Title;
            BaseType = (BaseType)(int)list.BaseType;
            DefaultViewUrl = list.DefaultViewUrl;
            DefaultDisplayFormUrl = ServerBridge.GetDefaultDisplayFormUrl(list);
            // Fills Fields along with the list, which the client library leaves unread unless they
            // are loaded themselves.
            Fields.Retrieve();
        }
    }
}
