// Stand-in for SharePoint's draft visibility setting of a list with content approval.
namespace Microsoft.SharePoint
{
    public enum DraftVisibilityType
    {
        Reader = 0,
        Author = 1,
        Approver = 2
    }
}
