// Stand-in for a file in the client object model: its name and server-relative URL.
using System;

namespace Microsoft.SharePoint.Client
{
    public class File : ClientObject
    {
        private readonly Func<SPFile> resolve;

        internal File(ClientContext context, Func<SPFile> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        public string Name { get; private set; }

        public string ServerRelativeUrl { get; private set; }

        internal override void Retrieve()
        {
            SPFile file = resolve();
            Name = file.Name;
            ServerRelativeUrl = file.ServerRelativeUrl;
        }
    }
}
