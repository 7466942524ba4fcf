// Stand-in for SharePoint's list base type enumeration (in-memory farm for the parts' server code).
namespace Microsoft.SharePoint
{
    public enum SPBaseType
    {
        UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5
    }
}
