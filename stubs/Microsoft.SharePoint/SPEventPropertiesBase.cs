// Stand-in for SharePoint's event properties base class (in-memory farm): cancelling an -ing event is done by
// setting Cancel or Status, with ErrorMessage as the message of the SPException the change then throws.
using System;

namespace Microsoft.SharePoint
{
    public class SPEventPropertiesBase
    {
        private SPEventReceiverStatus status;

        public SPEventReceiverType EventType { get; internal set; }

        public string ErrorMessage { get; set; }

        public string ReceiverData { get; internal set; }

        public SPEventReceiverStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public bool Cancel
        {
            get { return status != SPEventReceiverStatus.Continue; }
            set { status = value ? SPEventReceiverStatus.CancelWithError : SPEventReceiverStatus.Continue; }
        }
    }
}
