/*
 * Backs a SharePoint settings page. On first load it fills the title literals and loads
 * configuration JSON and the HTTP-proxy sign-in flag from WorkflowSettingsHelper into hidden
 * fields. On update it passes each non-empty hidden field, as set on the client, to the helper. It
 * then reports "success" or "failed" to the client through esriMapsApp.onCredentialsSet.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Resources = ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages
{
    public class WorkflowSettings : LayoutsPageBase
    {
        protected UpdatePanel updatePanel;
        protected Button btnUpdate;
        protected HiddenField hdnAutoSignGuest;
        protected HiddenField hdnAppLoginClientId;
        protected HiddenField hdnDeleteCredentials;
        protected HiddenField hdnWorkflowCredentials;
        protected HiddenField hdnConfiguration;
        protected HiddenField hdnAllowSignInOverHttpProxy;
        protected HtmlGenericControl workflowConfigDiv;
        protected Literal ltPageTitle;
        protected Literal ltPageTitleInTitleArea;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first request, so postbacks do not reload the titles or the
            // configuration values.
            if (!Page.IsPostBack)
            {
                ltPageTitle.Text = Resources.Strings.PageTitle_AppConfiguration;
                ltPageTitleInTitleArea.Text = Resources.Strings.PageTitle_AppConfiguration;
                hdnConfiguration.Value = WorkflowSettingsHelper.GetConfigurationsJson();
                hdnAllowSignInOverHttpProxy.Value = WorkflowSettingsHelper.GetAllowSigninOverHttp();
            }
        }

        protected void Update_Click(object sender, EventArgs e)
        {
            // The deletion runs before both SetConfiguration calls. An empty field is skipped, so
            // a blank field leaves its stored setting unchanged.
            try
            {
                if (!String.IsNullOrEmpty(hdnDeleteCredentials.Value))
                {
                    WorkflowSettingsHelper.DeleteConfiguration(hdnDeleteCredentials.Value);
                }
                if (!String.IsNullOrEmpty(hdnWorkflowCredentials.Value))
                {
                    WorkflowSettingsHelper.SetConfiguration(hdnWorkflowCredentials.Value);
                }
                if (!String.IsNullOrEmpty(hdnAppLoginClientId.Value))
                {
                    WorkflowSettingsHelper.SetConfiguration(hdnAppLoginClientId.Value);
                }
                if (!String.IsNullOrEmpty(hdnAutoSignGuest.Value))
                {
                    WorkflowSettingsHelper.SetAutoSignGuest(hdnAutoSignGuest.Value);
                }
                OnCredentialsSet("success");
            }
            catch
            {
                // Any exception from a helper call ends up here and is reported only as "failed".
                // Steps that already ran are not undone.
                OnCredentialsSet("failed");
            }
        }

        private void OnCredentialsSet(string message)
        {
            // Registering through ScriptManager lets the script also run after asynchronous
            // UpdatePanel postbacks.
            ScriptManager.RegisterStartupScript(btnUpdate, btnUpdate.GetType(), "credentialsSet",
                string.Format("<script language='javascript'>esriMapsApp.onCredentialsSet('{0}');</script>", message), false);
        }
    }
}
