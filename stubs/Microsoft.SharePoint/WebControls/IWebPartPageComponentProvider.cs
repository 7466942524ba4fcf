// Stand-in for SharePoint's contract of a web part that adds its own ribbon tabs.
namespace Microsoft.SharePoint.WebControls
{
    public interface IWebPartPageComponentProvider
    {
        WebPartContextualInfo WebPartContextualInfo { get; }
    }
}
