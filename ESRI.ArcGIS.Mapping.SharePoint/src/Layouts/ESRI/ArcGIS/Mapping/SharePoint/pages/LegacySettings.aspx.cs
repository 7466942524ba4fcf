/*
 * Shows a static page of legacy settings whose visible text all comes from the resource strings.
 */
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using Microsoft.SharePoint.WebControls;
using System;
using System.Web.UI.HtmlControls;

namespace ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages
{
  public class LegacySettings : LayoutsPageBase
  {
    protected global::System.Web.UI.WebControls.Literal ltPageDescription;
    protected global::System.Web.UI.WebControls.Literal ltBasemaps;
    protected global::System.Web.UI.WebControls.Literal ltConnections;
    protected global::System.Web.UI.WebControls.Literal ltLocators;
    protected global::System.Web.UI.WebControls.Literal ltSymbolFiles;
    protected global::System.Web.UI.WebControls.Literal ltArcGISMappingExtensions;
    protected global::System.Web.UI.WebControls.Literal ltPrintingFiles;
    protected global::System.Web.UI.WebControls.Literal ltPageTitle;
    protected global::System.Web.UI.WebControls.Literal ltPageTitleInTitleArea;

    /// <summary>
    /// The literals are set only on first load; on postbacks they keep their text through view
    /// state, so the page still reads the same.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
      // The description, both copies of the title, and the six section headings are all filled
      // from localized resources, so their language follows the resource culture.
      if (!Page.IsPostBack)
      {
        ltPageDescription.Text = Strings.LegacySettingsDescription;
        ltPageTitle.Text = Strings.PageTitle_LegacySettings;
        ltPageTitleInTitleArea.Text = Strings.PageTitle_LegacySettings;

        ltBasemaps.Text = Strings.BaseMaps;
        ltConnections.Text = Strings.Connections;
        ltLocators.Text = Strings.Locators;
        ltPrintingFiles.Text = Strings.PrintingFiles;
        ltSymbolFiles.Text = Strings.SymbolFiles;
        ltArcGISMappingExtensions.Text = Strings.ArcGISMappingExtensions;
      }
    }
  }
}
