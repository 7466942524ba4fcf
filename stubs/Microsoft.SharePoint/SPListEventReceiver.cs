// Stand-in for SharePoint's list event receiver base (in-memory farm): SPList.Delete calls these.
namespace Microsoft.SharePoint
{
    public class SPListEventReceiver : SPEventReceiverBase
    {
        public virtual void ListDeleting(SPListEventProperties properties) { }
        public virtual void ListDeleted(SPListEventProperties properties) { }
    }
}
