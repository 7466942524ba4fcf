// Stand-in for a folder in the client object model: its server-relative URL and its files.
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Unread ServerRelativeUrl is null here; the client library throws for a property not loaded.
    /// </summary>
    public class Folder : ClientObject
    {
        private readonly Func<SPFolder> resolve;
        private FileCollection files;

        internal Folder(ClientContext context, Func<SPFolder> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        internal SPFolder ServerObject
        {
            get { return resolve(); }
        }

        public string ServerRelativeUrl { get; private set; }

        public FileCollection Files
        {
            get
            {
                if (files == null)
                    files = new FileCollection(Context, this);
                return files;
            }
        }

        internal override void Retrieve()
        {
            ServerRelativeUrl = ServerObject.ServerRelativeUrl;
        }
    }
}
