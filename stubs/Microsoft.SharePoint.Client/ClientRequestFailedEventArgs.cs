// Stand-in for the arguments of a client query that failed: the exception the server stand-in threw.
using System;

namespace Microsoft.SharePoint.Client
{
    public class ClientRequestFailedEventArgs : EventArgs
    {
        public ClientRequestFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public string Message
        {
            get { return Exception != null ? Exception.Message : null; }
        }

        public string StackTrace
        {
            get { return Exception != null ? Exception.StackTrace : null; }
        }
    }
}
