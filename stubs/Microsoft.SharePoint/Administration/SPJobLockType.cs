// Stand-in for SharePoint's timer job lock types (in-memory farm).
namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType
    {
        None = 0, ContentDatabase = 1, Job = 2
    }
}
