// Stand-in for the callback of a client query that succeeded.
namespace Microsoft.SharePoint.Client
{
    public delegate void ClientRequestSucceededEventHandler(object sender, ClientRequestSucceededEventArgs args);
}
