// Stand-in for SharePoint's receiver synchronization enumeration (in-memory farm for the parts' server code).
namespace Microsoft.SharePoint
{
    public enum SPEventReceiverSynchronization
    {
        Default = 0, Synchronous = 1, Asynchronous = 2
    }
}
