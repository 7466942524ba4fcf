// Stand-in for a site user in the client object model: the server user's display name, login name and email.
using System;

namespace Microsoft.SharePoint.Client
{
    public class User : ClientObject
    {
        private readonly Func<SPUser> resolve;

        internal User(ClientContext context, Func<SPUser> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        public string Title { get; private set; }

        public string LoginName { get; private set; }

        public string Email { get; private set; }

        internal override void Retrieve()
        {
            SPUser user = resolve();
            Title = user.Name;
            LoginName = user.LoginName;
            Email = user.Email;
        }
    }
}
