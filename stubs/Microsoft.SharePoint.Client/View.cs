// Stand-in for a list view in the client object model: its title, query, fields and whether it is the default view.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class View : ClientObject
    {
        private readonly Func<SPView> resolve;

        internal View(ClientContext context, Func<SPView> resolve)
            : base(context)
        {
            this.resolve = resolve;
            ViewFields = new ViewFieldCollection(context);
        }

        public Guid Id { get; private set; }

        public string Title { get; private set; }

        public string ViewQuery { get; private set; }

        public bool DefaultView { get; private set; }

        public ViewFieldCollection ViewFields { get; private set; }

        internal override void Retrieve()
        {
            SPView view = resolve();
            Id = view.ID;
            Title = view.Title;
            ViewQuery = view.Query;
            DefaultView = view.DefaultView;
            ViewFields.Set(view.ViewFields.Cast<string>());
        }
    }
}
