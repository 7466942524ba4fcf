// Stand-in (in-memory farm): what one site collection keeps; every SPSite opened on it shares this.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal sealed class SPSiteData
    {
        internal Guid Id = Guid.NewGuid();
        internal string Url;                 // absolute, no trailing slash
        internal string ServerRelativeUrl;   // "/" or "/sites/a"
        internal SPWebApplication WebApplication;
        internal SPWeb RootWeb;
        internal readonly List<SPWeb> Webs = new List<SPWeb>();
        internal readonly List<SPUser> Users = new List<SPUser>();
        internal int NextUserId = 1;

        internal SPUser EnsureUser(string loginName)
        {
            foreach (SPUser user in Users)
            {
                if (string.Equals(user.LoginName, loginName, StringComparison.OrdinalIgnoreCase))
                    return user;
            }
            string name = loginName.Contains("\\") ? loginName.Substring(loginName.LastIndexOf('\\') + 1) : loginName;
            SPUser added = new SPUser(NextUserId++, loginName, name, string.Empty);
            Users.Add(added);
            if (RootWeb != null)
                RootWeb.AddUserInfoItem(added);
            return added;
        }
    }
}
