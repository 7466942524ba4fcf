// Stand-in for the callback of a client query that failed.
namespace Microsoft.SharePoint.Client
{
    public delegate void ClientRequestFailedEventHandler(object sender, ClientRequestFailedEventArgs args);
}
