// Stand-in for the mapping framework: the error of an asynchronous operation, with the caller's state.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
            : this(exception, null)
        {
        }

        public ExceptionEventArgs(Exception exception, object userState)
        {
            Exception = exception;
            UserState = userState;
        }

        public Exception Exception { get; private set; }

        public object UserState { get; private set; }
    }
}
