// Stand-in for SharePoint's item kind enumeration (in-memory farm).
namespace Microsoft.SharePoint
{
    public enum SPFileSystemObjectType
    {
        Invalid = -1, File = 0, Folder = 1, Web = 2
    }
}
