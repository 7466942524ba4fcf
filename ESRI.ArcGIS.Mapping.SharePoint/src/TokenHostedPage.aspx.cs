/*
 * Shows the mapping page in a full-width iframe, building its address from this request's query
 * string. It also exposes a GetToken page method that issues read-write tokens for the current
 * site. OnInit enables page methods by adding or switching on a ScriptManager. Render points the
 * PageMethods proxy at this page's own layouts path.
 */
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Mapping.SharePoint
{
  public class TokenHostedPage : LayoutsPageBase
  {
    #region Override Methods

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      ScriptManager manager = ScriptManager.GetCurrent(Page);
      // If the master page has no ScriptManager, one is inserted at the start of the form so page
      // methods can be used.
      if (manager == null)
      {
        ScriptManager newManager = new ScriptManager();
        newManager.EnablePageMethods = true;
        Page.Form.Controls.AddAt(0, newManager);
      }
      else
      {
        manager.EnablePageMethods = true;
      }

    }

    protected override void Render(HtmlTextWriter writer)
    {
      // The lone semicolon ends any unterminated preceding script statement before the set_path
      // call.
      ScriptManager.RegisterClientScriptBlock(this, typeof(TokenHostedPage), "semicolon", ";", true);
      ScriptManager.RegisterClientScriptBlock(this, typeof(TokenHostedPage), "set_path", string.Format("PageMethods.set_path(\"{0}/_Layouts/{1}ESRI.ArcGIS.Mapping.SharePoint/pages/TokenHostedPage.aspx\");", SPContext.Current.Site.Url, SharepointUtils.GetHivePrefix()), true);
      base.Render(writer);
    }

    #endregion

    protected PlaceHolder iframeDiv;
    protected global::System.Web.UI.WebControls.Literal ltPageTitle;
    protected global::System.Web.UI.WebControls.Literal ltPageTitleInTitleArea;

    protected void Page_Load(object sender, EventArgs e)
    {
      if (!Page.IsPostBack)
      {
        ltPageTitle.Text = Core.Resources.Strings.PageTitle_EsriMaps;
        ltPageTitleInTitleArea.Text = Core.Resources.Strings.PageTitle_EsriMaps;

        // The height defaults to 500px and can be overridden by the HeightStyle query parameter.
        string heightStyle = "500px";
        if (Page.Request.QueryString["HeightStyle"] != null)
        {
          heightStyle = Page.Request.QueryString["HeightStyle"];
        }
        // Both values are HTML-encoded because they are written inside single-quoted attributes,
        // so a quote in the URL or height cannot end the attribute.
        iframeDiv.Controls.Add(new LiteralControl(string.Format("<iframe id='EsriMapsPageFrame' src='{0}' scrolling='no' style='width: 100%; height: {1}; border: 0' frameborder='0'></iframe>", HttpUtility.HtmlEncode(SharepointUtils.GetFullHostedPageUrl(Request.Url.Query)), HttpUtility.HtmlEncode(heightStyle))));
      }
    }

    [WebMethod]
    public static string GetToken()
    {
      // The token carries ReadWrite permission for the current site.
      return Core.Security.TokenProvider.GetToken(SPContext.Current.Site, Core.Security.PermissionsLevel.ReadWrite, true);
    }
  }
}
