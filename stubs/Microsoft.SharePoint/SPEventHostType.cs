// Stand-in for SharePoint's event host type enumeration (in-memory farm for the parts' server code).
namespace Microsoft.SharePoint
{
    public enum SPEventHostType
    {
        Site = 0, Web = 1, List = 2, ListItem = 3, ContentType = 4, Workflow = 5, Feature = 6
    }
}
