// Stand-in for SharePoint's application page base: a page that runs against the current site and web.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;

    public class LayoutsPageBase : Page
    {
        public SPWeb Web
        {
            get { return SPContext.Current.Web; }
        }

        public SPSite Site
        {
            get { return SPContext.Current.Site; }
        }
    }
}
