/*
 * Hosts an external page in an iframe so a user can set up a workflow association, and passes data
 * between that page and SharePoint through hidden fields. On every load it reads three values from
 * the root web's configuration list. It adds the client IDs of the hidden fields and buttons to
 * them, and builds the iframe's address from the result. On first load it also fills two hidden
 * fields with existing external content type metadata and the titles of the root web's lists. The
 * table and field handlers read the JSON in hdnAssociationData, query SQL Server and write results
 * or error text back into hidden fields. OK hands the three JSON values to the workflow helper and
 * returns to the workflow settings page, while Cancel only returns. OnInit and Render set up
 * PageMethods so client script can call GetToken on this page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Workflow.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using System.Data.SqlClient;

namespace ESRI.ArcGIS.Mapping.SharePoint
{
  public class BCSWorkflowAssociationForm : Microsoft.SharePoint.WebControls.LayoutsPageBase
  {
    #region Override Methods

    /// <summary>
    /// Page methods need a ScriptManager with EnablePageMethods set. If the master page supplies
    /// none, one is created and inserted as the first control in the form; otherwise the existing
    /// one is switched on.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      //ref http://msdn.microsoft.com/en-us/library/bb925471.aspx
      ScriptManager manager = ScriptManager.GetCurrent(Page);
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
      // The standalone semicolon is registered before the set_path call, so any unterminated
      // statement in the script emitted before it ends there.
      ScriptManager.RegisterClientScriptBlock(this, typeof(Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages.GeocodeWorkflowAssociationFormJ), "semicolon", ";", true);
      // Points the PageMethods proxy at this page's full address: the site URL, then /_Layouts/,
      // the hive prefix and the page path. GetToken calls then resolve to this page whatever the
      // browser's current URL is.
      ScriptManager.RegisterClientScriptBlock(this, typeof(Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages.GeocodeWorkflowAssociationFormJ), "set_path", string.Format("PageMethods.set_path(\"{0}/_Layouts/{1}ESRI.ArcGIS.Mapping.SharePoint/pages/BCSWorkflowAssociationForm.aspx\");", SPContext.Current.Site.Url, SharepointUtils.GetHivePrefix()), true);
      base.Render(writer);
    }

    #endregion

    protected Button OK;
    protected Button Cancel;
    protected global::System.Web.UI.UpdatePanel updatePanel;
    protected Button GetTablesButton;
    protected Button GetFieldsButton;

    /// <summary>
    /// These fields carry server results to the client as JSON, or carry the message of a caught
    /// exception.
    /// </summary>
    protected HiddenField hdnBdcDbMetaData;
    protected HiddenField hdnTableMetaData;
    protected HiddenField hdnErrorMessage;

    /// <summary>
    /// These fields carry JSON between the browser and the server handlers; hdnAssociationData is
    /// the input the button handlers read.
    /// </summary>
    protected HiddenField hdnAssociationData;
    protected HiddenField hdnLocationFieldConfiguration;
    protected HiddenField hdnBdcECTMetaData;
    protected HiddenField hdnSharePointListMetaData;
    protected HiddenField hdnDataEnrichmentParameter;

    protected PlaceHolder iframeDiv;

    protected global::System.Web.UI.WebControls.Literal ltPageTitle;
    protected global::System.Web.UI.WebControls.Literal ltPageTitleInTitleArea;

    protected void Page_Load(object sender, EventArgs e)
    {
      if (!Page.IsPostBack)
      {
        ltPageTitle.Text = Core.Resources.Strings.PageTitle_EsriMapsConnectWorkflow;
        ltPageTitleInTitleArea.Text = Core.Resources.Strings.PageTitle_EsriMapsConnectWorkflow;
      }
      string ArcGISConnection = "";
      string AllowSignInOverHttpProxy = "";
      string EsriMapsProxyUrl = "";
      try
      {
        SPList configSettingsList = SPContext.Current.Site.RootWeb.Lists[ListConstants.ConfigurationSettingList];
        // First throws if no item has this title, so a missing setting ends in the catch below and
        // the error page. Because of the "as string" cast, a non-string value becomes null.
        SPListItem item = configSettingsList.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "ArcGISConnection"));
        ArcGISConnection = (item[ListConstants.ConfigurationSettingList_Value] ?? "") as string;
        item = configSettingsList.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "AllowSignInOverHttpProxy"));
        // An empty value falls back to "False", and the proxy value below falls back to
        // "proxy.ashx".
        AllowSignInOverHttpProxy = (item[ListConstants.ConfigurationSettingList_Value] ?? "False") as string;
        item = configSettingsList.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "EsriMapsProxy"));
        EsriMapsProxyUrl = (item[ListConstants.ConfigurationSettingList_Value] ?? "proxy.ashx") as string;


        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("ArcGISConnection", ArcGISConnection);
        dict.Add("EsriMapsWebRoot", ListConstants.EsriMapsWebRootPath);
        dict.Add("EsriMapsProxyUrl", EsriMapsProxyUrl);
        dict.Add("OAuthAppId", Core.Security.TokenProvider.GetCredentialValue(SPContext.Current.Site, "AppId", Core.Security.PermissionsLevel.Read, false));

        // The client IDs go to the hosted page, so it can address these generated control IDs
        // rather than the server-side names.
        dict.Add("hdnAssociationData", hdnAssociationData.ClientID);
        dict.Add("hdnLocationFieldConfiguration", hdnLocationFieldConfiguration.ClientID);
        dict.Add("hdnBdcDbMetaData", hdnBdcDbMetaData.ClientID);
        dict.Add("hdnBdcECTMetaData", hdnBdcECTMetaData.ClientID);
        dict.Add("hdnDataEnrichmentParameter", hdnDataEnrichmentParameter.ClientID);
        dict.Add("hdnSharePointListMetaData", hdnSharePointListMetaData.ClientID);

        dict.Add("hdnErrorMessage", hdnErrorMessage.ClientID);
        dict.Add("hdnTableMetaData", hdnTableMetaData.ClientID);

        dict.Add("OK", OK.ClientID);
        dict.Add("GetTablesButton", GetTablesButton.ClientID);
        dict.Add("GetFieldsButton", GetFieldsButton.ClientID);
        dict.Add("Cancel", Cancel.ClientID);
        dict.Add("InitTarget", "AddExternalData");
        dict.Add("InitScriptPath", "AddDataInit.js");
        dict.Add("SPLanguage", SPContext.Current.Web.Locale.Name);

        dict.Add("AllowSignInOverHttpProxy", AllowSignInOverHttpProxy);
        dict.Add("SiteUrlRelative", SPContext.Current.Web.ServerRelativeUrl);

        // This runs on postbacks too, because controls added dynamically are not recreated on
        // postback and the iframe would otherwise disappear.
        string output = String.Format("<iframe id='EM4SPBCS' src='{0}' scrolling='no' style='width: 550px; height: 650px; border: 0' frameborder='0'></iframe>", SharepointUtils.GetFullHostedPageUrl(dict));
        iframeDiv.Controls.Add(new LiteralControl(output));

        // Metadata is loaded only on first load; on postbacks the hidden field values come back
        // with the posted form.
        if (!IsPostBack)
        {
          List<BdcEntityMetadata> obj = BdcDbHelper.getExsitingEM4SPECT(SPContext.Current.Site);
          hdnBdcECTMetaData.Value = JsonSerializer.Serialize<List<BdcEntityMetadata>>(obj);

          List<string> objSPLists = new List<string>();
          // Titles are taken from the root web's lists, not from the current web's.
          foreach (SPList l in SPContext.Current.Site.RootWeb.Lists)
          {
            objSPLists.Add(l.Title);
          }
          hdnSharePointListMetaData.Value = JsonSerializer.Serialize<List<string>>(objSPLists);
        }
      }
      catch (Exception ex)
      {
        // Any failure while building the page, such as a missing setting or list, sends the user
        // to the SharePoint error page with the exception message.
        SPUtility.TransferToErrorPage(ex.Message);
      }
    }

    protected void OK_Click(object sender, EventArgs e)
    {
      // The three hidden values are passed as posted. UseSource lets a Source query parameter
      // override WrkSetng.aspx as the target, and ClientQueryString carries the current query
      // along.
      BCSWorkflowHelper.On_OK_Click_StartWrokflow(hdnAssociationData.Value, hdnLocationFieldConfiguration.Value, hdnDataEnrichmentParameter.Value);
      // Redirect to workflow settings page
      SPUtility.Redirect("WrkSetng.aspx", SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.UseSource, HttpContext.Current, Page.ClientQueryString);

    }
    /// <summary>
    /// Only DBConnString is taken from the association JSON. Bad JSON or an unreachable database is
    /// reported through hdnErrorMessage instead of the error page, so the form stays in place.
    /// </summary>
    protected void GetTablesButton_Click(object sender, EventArgs e)
    {
      try
      {
        var Str = hdnAssociationData.Value;
        string DBConnString = JsonSerializer.Deserialize<BCSWorkflowAssociationData>(Str).DBConnString;
        BdcDbMetaData str = BdcDbHelper.getDbTables(DBConnString);
        hdnBdcDbMetaData.Value = JsonSerializer.Serialize<BdcDbMetaData>(str);
      }
      catch (Exception ex)
      {
        hdnErrorMessage.Value = ex.Message;
      }
    }

    protected void GetFieldsButton_Click(object sender, EventArgs e)
    {
      try
      {
        var Str = hdnAssociationData.Value;
        string DBConnString = JsonSerializer.Deserialize<BCSWorkflowAssociationData>(Str).DBConnString;
        string TableName = JsonSerializer.Deserialize<BCSWorkflowAssociationData>(Str).DBTableName;
        // The using block closes the connection even when reading the fields throws.
        using (SqlConnection DBconnection = new SqlConnection(DBConnString))
        {
          DBconnection.Open();
          List<BDCDbField> jsonData = BdcDbHelper.getDbTableFields(DBconnection, TableName);
          hdnTableMetaData.Value = JsonSerializer.Serialize<List<BDCDbField>>(jsonData);
        }
      }
      catch (Exception ex)
      {
        hdnErrorMessage.Value = ex.Message;
      }
    }

    protected void Cancel_Click(object sender, EventArgs e)
    {
      SPUtility.Redirect("WrkSetng.aspx", SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.UseSource, HttpContext.Current, Page.ClientQueryString);
    }

    /// <summary>
    /// This static page method is exposed to client script through PageMethods and returns a
    /// read-level token for the current site.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static string GetToken()
    {
      return ESRI.ArcGIS.Mapping.SharePoint.Core.Security.TokenProvider.GetToken(SPContext.Current.Site, Core.Security.PermissionsLevel.Read, true);
    }
  }
}
