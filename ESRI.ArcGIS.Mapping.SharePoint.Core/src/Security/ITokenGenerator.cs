/*
 * Declares the two credential levels and a contract for getting tokens, guest support and stored
 * credential values per site and level.
 */
using Microsoft.SharePoint;
using System.Web.Script.Serialization;
namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    /// <summary>
    /// WorkflowSettingsHelper.DeleteConfiguration parses request text against these member names,
    /// so renaming a member changes which input it accepts.
    /// </summary>
    public enum PermissionsLevel
    {
        Workflow,
        AppLogin,
        // The levels the pages and web parts ask for: each hands the app login to a browser.
        Browse = AppLogin,
        Read = AppLogin,
        ReadOnly = AppLogin,
        ReadWrite = AppLogin
    }

    public interface ITokenGenerator
    {
        string GetToken(SPSite site, PermissionsLevel permissionsLevel, bool reset = false);
        bool GetSupportsGuest(SPSite site, PermissionsLevel permissionsLevel);
        string GetCredentialValue(SPSite site, string credentialName, PermissionsLevel permissionsLevel);
        string GetServerToken(SPSite site, string serverUrl, PermissionsLevel permissionsLevel, bool reset = false);
    }
}
