// Stand-in for a SharePoint web in the client object model: it stands for the server web at its context's URL.
using System;
using Microsoft.BusinessData.MetadataModel;

namespace Microsoft.SharePoint.Client
{
    public class Web : ClientObject
    {
        private readonly Func<SPWeb> resolve;
        private ListCollection lists;

        internal Web(ClientContext context, Func<SPWeb> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        internal SPWeb ServerObject
        {
            get { return resolve(); }
        }

        public ListCollection Lists
        {
            get
            {
                if (lists == null)
                    lists = new ListCollection(Context, this);
                return lists;
            }
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            return new Folder(Context, () => ServerBridge.GetFolder(ServerObject, serverRelativeUrl));
        }

        /// <summary>
        /// The site user of that login name, added to the site when it is not there yet.
        /// </summary>
        public User EnsureUser(string logonName)
        {
            return new User(Context, () => ServerObject.EnsureUser(logonName));
        }

        /// <summary>
        /// The external content type of that namespace and name in the web's business data catalog.
        /// </summary>
        public Entity GetEntity(string @namespace, string name)
        {
            return new Entity(Context, () => ServerBridge.GetEntity(ServerObject, @namespace, name));
        }

        internal override void Retrieve()
        {
            SPWeb web = ServerObject;
        }
    }
}
