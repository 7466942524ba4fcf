// Stand-in for SharePoint's form digest control: renders the hidden request digest a postback carries.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class FormDigest : WebControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"__REQUESTDIGEST\" value=\"{0}\" />", Guid.NewGuid().ToString("N"));
        }
    }
}
