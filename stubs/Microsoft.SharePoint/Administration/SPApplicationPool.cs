// Stand-in for a web application's application pool (in-memory farm): the account it runs as.
namespace Microsoft.SharePoint.Administration
{
    public class SPApplicationPool
    {
        internal SPApplicationPool(string name, string username)
        {
            Name = name;
            Username = username;
        }

        public string Name { get; }

        public string Username { get; set; }
    }
}
