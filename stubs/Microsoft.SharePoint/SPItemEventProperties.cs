// Stand-in for the properties of an item event (in-memory farm).
namespace Microsoft.SharePoint
{
    public class SPItemEventProperties : SPEventPropertiesBase
    {
        internal SPItemEventProperties(SPList list, SPListItem item, SPEventReceiverType type)
        {
            List = list;
            ListItem = item;
            EventType = type;
            AfterProperties = new SPItemEventDataCollection();
        }

        public SPList List { get; }

        public SPListItem ListItem { get; }

        public SPItemEventDataCollection AfterProperties { get; }
    }
}
