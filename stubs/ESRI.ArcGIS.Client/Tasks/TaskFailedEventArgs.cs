// Stand-in for the mapping client API: the error a task's asynchronous request ended with.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System;

    public class TaskFailedEventArgs : EventArgs
    {
        public TaskFailedEventArgs(Exception error, object userState)
        {
            Error = error;
            UserState = userState;
        }

        public Exception Error { get; private set; }

        public object UserState { get; private set; }
    }
}
