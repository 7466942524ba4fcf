// Stand-in for the properties of a list event (in-memory farm).
namespace Microsoft.SharePoint
{
    public class SPListEventProperties : SPEventPropertiesBase
    {
        internal SPListEventProperties(SPWeb web, SPList list, SPEventReceiverType type)
        {
            Web = web;
            EventType = type;
            ListTitle = list.Title;
        }

        public SPWeb Web { get; }

        public string ListTitle { get; }
    }
}
