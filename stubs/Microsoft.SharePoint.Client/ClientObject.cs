// Stand-in for an object of the SharePoint client object model: it stands for a server object and takes its values
// from the in-memory SharePoint stand-in when its context runs the query it was loaded in.
namespace Microsoft.SharePoint.Client
{
    public abstract class ClientObject
    {
        internal ClientObject(ClientContext context)
        {
            Context = context;
        }

        public ClientContext Context { get; private set; }

        /// <summary>
        /// Reads this object's values from the server object it stands for.
        /// </summary>
        internal abstract void Retrieve();
    }
}
