/*
 * Adds extensions either from an uploaded file or from an address typed into a hidden field, and
 * on every request gives the client the current configuration. On a postback one of the two inputs
 * is handled; on first load only the titles are set.
 */
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint.WebControls;
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
namespace ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages
{
  public class ManageExtensions : LayoutsPageBase
  {
    #region PageMethods
    protected FormDigest SharePointDigestForm;
    protected HiddenField hdnConfigurationSettings;
    protected HiddenField hdnExtensionFromAddress;
    protected HiddenField hdnErrorMsg;
    protected FileUpload fileUpload;
    protected HtmlGenericControl divHtml;
    protected Button fromAddress;
    protected global::System.Web.UI.WebControls.Literal ltPageTitle;
    protected global::System.Web.UI.WebControls.Literal ltPageTitleInTitleArea;

    protected void Page_Load(object sender, EventArgs e)
    {
      if (Page.IsPostBack)
      {
        try
        {
          // An upload takes precedence over an address. Only the first posted file is used, and a
          // zero-length file counts as none, so the address is checked instead.
          if (Request.Files != null && Request.Files.Count > 0 && Page.Request.Files[0].ContentLength > 0)
          {
            HttpPostedFile postedFile = Page.Request.Files[0];
            ManageExtensionsHelper.UploadExtensionsInDocumentLibrary(postedFile);
          }
          else
          {
            if (!string.IsNullOrEmpty(hdnExtensionFromAddress.Value))
            {
              ManageExtensionsHelper.PopulateExtensionFromAddress(hdnExtensionFromAddress.Value);
              // The address is cleared after use, so a later postback does not add the same
              // extension again.
              hdnExtensionFromAddress.Value = null;
            }
          }
        }
        catch (Exception ex)
        {
          // Errors go back to the client in hdnErrorMsg instead of an error page.
          hdnErrorMsg.Value = ex.Message;
        }
      }
      else
      {
        ltPageTitle.Text = Core.Resources.Strings.PageTitle_ManageExtentions;
        ltPageTitleInTitleArea.Text = Core.Resources.Strings.PageTitle_ManageExtentions;
      }
      // This is refreshed after any upload or address was handled, so the client sees the changed
      // configuration.
      hdnConfigurationSettings.Value = ManageExtensionsHelper.GetConfigurationStr();
    }

    #endregion PageMethods
  }
}
