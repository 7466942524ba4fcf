// Stand-in for the client object model's list base types (same values as the server's SPBaseType).
namespace Microsoft.SharePoint.Client
{
    public enum BaseType
    {
        None = -1,
        GenericList = 0,
        DocumentLibrary = 1,
        Unused = 2,
        DiscussionBoard = 3,
        Survey = 4,
        Issue = 5
    }
}
