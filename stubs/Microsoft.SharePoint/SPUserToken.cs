// Stand-in for SharePoint's user token (in-memory farm): names the user a site collection is opened as.
namespace Microsoft.SharePoint
{
    using System;

    [Serializable]
    public class SPUserToken
    {
        internal SPUserToken(string loginName)
        {
            LoginName = loginName;
        }

        public string LoginName { get; }
    }
}
