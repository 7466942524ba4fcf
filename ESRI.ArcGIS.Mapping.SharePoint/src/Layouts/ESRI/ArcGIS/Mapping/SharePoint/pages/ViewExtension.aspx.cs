/*
 * Layouts page whose code only sets its localized title text on first load.
 */
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint.WebControls;
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
namespace ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages
{
  public class ViewExtension : LayoutsPageBase
  {
    #region PageMethods
    protected HiddenField hdnErrorMsg;
    protected HtmlGenericControl divHtml;
    protected global::System.Web.UI.WebControls.Literal ltPageTitle;
    protected global::System.Web.UI.WebControls.Literal ltPageTitleInTitleArea;

    /// <summary>
    /// On postbacks the title literals are not set again here.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
      if (!Page.IsPostBack)
      {
        ltPageTitle.Text = Core.Resources.Strings.PageTitle_ViewExtensions;
        ltPageTitleInTitleArea.Text = Core.Resources.Strings.PageTitle_ViewExtensions;
      }
    }

    #endregion PageMethods
  }
}
