// Stand-in for a list view (in-memory farm): its fields, query and row limit are kept.
using System;

namespace Microsoft.SharePoint
{
    public class SPView
    {
        internal SPView(SPList list, string title, bool defaultView)
        {
            ParentList = list;
            Title = title;
            DefaultView = defaultView;
            ID = Guid.NewGuid();
            ViewFields = new SPViewFieldCollection(this);
            RowLimit = 30;
            Paged = true;
            Query = string.Empty;
        }

        public Guid ID { get; }

        public string Title { get; set; }

        public SPList ParentList { get; }

        public bool DefaultView { get; set; }

        public bool Hidden { get; set; }

        public bool Paged { get; set; }

        public uint RowLimit { get; set; }

        public string Query { get; set; }

        public SPViewFieldCollection ViewFields { get; }

        /// <summary>
        /// The URL is rebuilt from the current title with spaces removed, so renaming the view
        /// changes it, unlike SharePoint, where a view's URL is fixed at creation.
        /// </summary>
        public string Url { get { return ParentList.RootFolder.Url + "/" + (ParentList.BaseType == SPBaseType.DocumentLibrary ? "Forms/" : string.Empty) + Title.Replace(" ", string.Empty) + ".aspx"; } }

        public string ServerRelativeUrl { get { return SPUrl.Combine(ParentList.ParentWeb.ServerRelativeUrl, Url); } }

        public void Update()
        {
            if (DefaultView)
            {
                foreach (SPView other in ParentList.ViewStore)
                {
                    if (other != this)
                        other.DefaultView = false;
                }
            }
        }
    }
}
