// Stand-in for the server ribbon control that SharePoint's page ribbon derives from.
namespace Microsoft.Web.CommandUI
{
    using System.Web.UI.WebControls;

    public class Ribbon : WebControl
    {
    }
}
