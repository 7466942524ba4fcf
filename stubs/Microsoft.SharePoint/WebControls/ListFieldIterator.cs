// Stand-in for SharePoint's list field iterator: the container of a list form's field controls.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;

    public class ListFieldIterator : Control
    {
    }
}
