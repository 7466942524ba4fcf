// Stand-in for SharePoint's template container: holds the controls a field control's template creates.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;

    public class TemplateContainer : Control
    {
    }
}
