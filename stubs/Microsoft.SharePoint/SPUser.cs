// Stand-in for a SharePoint user (in-memory farm): the site's users are kept by the site collection.
namespace Microsoft.SharePoint
{
    public class SPUser : SPPrincipal
    {
        internal SPUser(int id, string loginName, string name, string email)
        {
            ID = id;
            LoginName = loginName;
            Name = name;
            Email = email;
        }

        public string Email { get; set; }

        public SPUserToken UserToken { get { return new SPUserToken(LoginName); } }

        public override string ToString()
        {
            return ID + ";#" + Name;
        }
    }
}
