// Stand-in for SharePoint's SPException (in-memory farm for the parts' server code).
using System;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception innerException) : base(message, innerException) { }
        public SPException(string message, int errorCode) : base(message) { ErrorCode = errorCode; }

        public int ErrorCode { get; }
    }
}
