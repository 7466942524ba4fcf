// Stand-in for SharePoint's script registration: adds a layouts script to the page.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;

    public class ScriptLink
    {
        public static void RegisterScriptAfterUI(Page page, string name, bool localizable, bool defer)
        {
            page.ClientScript.RegisterClientScriptInclude(typeof(ScriptLink), name, "/_layouts/" + name);
        }
    }
}
