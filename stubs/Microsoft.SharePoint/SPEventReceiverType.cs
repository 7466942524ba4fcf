// Stand-in for SharePoint's event receiver type enumeration (in-memory farm for the parts' server code).
namespace Microsoft.SharePoint
{
    public enum SPEventReceiverType
    {
        InvalidReceiver = -1,
        ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ItemCheckingIn = 4, ItemCheckingOut = 5,
        FieldAdding = 101, FieldUpdating = 102, FieldDeleting = 103, ListAdding = 104, ListDeleting = 105,
        ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003, ItemCheckedIn = 10004, ItemCheckedOut = 10005,
        FieldAdded = 10101, FieldUpdated = 10102, FieldDeleted = 10103, ListAdded = 10104, ListDeleted = 10105
    }
}
