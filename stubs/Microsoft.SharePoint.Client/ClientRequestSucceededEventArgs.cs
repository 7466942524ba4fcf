// Stand-in for the arguments of a client query that succeeded.
using System;

namespace Microsoft.SharePoint.Client
{
    public class ClientRequestSucceededEventArgs : EventArgs
    {
    }
}
