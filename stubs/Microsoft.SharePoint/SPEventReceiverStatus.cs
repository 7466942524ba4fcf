// Stand-in for SharePoint's receiver status enumeration (in-memory farm for the parts' server code).
namespace Microsoft.SharePoint
{
    public enum SPEventReceiverStatus
    {
        Continue = 0, CancelNoError = 1, CancelWithError = 2, CancelWithRedirectUrl = 3
    }
}
