/*
 * Reads and writes the stored sign-in settings for the two permission levels and returns them to
 * the settings page as JSON. GetConfigurationsJson builds one Configuration per level through
 * GetConfiguration, which reads stored values via TokenProvider and CredentialsManager for the
 * current site. SetConfiguration and SetAutoSignGuest parse posted JSON and build a name-to-value
 * dictionary with the keys UserName, AppId and AppSecret or Password, ArcGISConnection and
 * AutoSignGuest. They pass that dictionary to CredentialsManager.SetCredentials. Every method
 * depends on SPContext.Current, so it only works inside a request for a site, and the write and
 * delete methods pass any exception on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.SharePoint;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Portal;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class WorkflowSettingsHelper
    {
        public static string GetConfigurationsJson()
        {
            var configuration = new Configurations();
            configuration.appLogin = GetConfiguration(PermissionsLevel.AppLogin);
            configuration.workflow = GetConfiguration(PermissionsLevel.Workflow);
            // GetConfiguration always returns an object, but it leaves userName null when the user
            // cannot manage that level, so an empty name covers both unset and unmanageable
            // app-login credentials; either way the workflow entry is told to offer creating an
            // app-login app.
            if (configuration.appLogin == null || string.IsNullOrEmpty(configuration.appLogin.userName))
            {
                if (configuration.workflow != null)
                    configuration.workflow.createAppLoginApp = true;
            }
            // Property names are serialized as declared, giving JSON such as
            // {"appLogin":{"userName":...},"workflow":{...}}.
            return _serializer.Serialize(configuration);
        }

        public static void SetConfiguration(string configuration)
        {
            try
            {
                if (!string.IsNullOrEmpty(configuration))
                {
                    var appDetails = _serializer.Deserialize<AppDetails>(configuration);
                    // The posted JSON is treated as an app registration only when both client_id
                    // and owner are present; otherwise the same text is reread below as a loose
                    // dictionary of user-login fields.
                    if (appDetails != null && !string.IsNullOrEmpty(appDetails.client_id) && !string.IsNullOrEmpty(appDetails.owner))
                    {
                        var credentials = new Dictionary<string, string>();
                        credentials.Add("UserName", appDetails.owner);
                        credentials.Add("AppId", appDetails.client_id);
                        credentials.Add("AppSecret", appDetails.noSecret ? "" : appDetails.client_secret);
                        // The stored connection is the level's portal URL, which GetConfiguration
                        // compares against to decide whether AppId belongs to the current portal.
                        credentials.Add("ArcGISConnection", TargetApplicationsManager.GetTargetApplicationPortalUrl(SPContext.Current.Site, appDetails.credentialType));
                        // Stored as "true" or "false" text so that bool.TryParse in
                        // GetConfiguration can read it back.
                        credentials.Add("AutoSignGuest", appDetails.autoSignGuest ? "true" : "false");
                        CredentialsManager.SetCredentials(SPContext.Current.Site, credentials, appDetails.credentialType);
                    }
                    else
                    {
                        // A missing key stores null, and `as string` also yields null for
                        // non-string values.
                        var cred = _serializer.Deserialize<Dictionary<string, object>>(configuration);
                        if (cred != null)
                        {
                            var credentials = new Dictionary<string, string>();
                            credentials.Add("UserName", cred.ContainsKey("UserName") ? cred["UserName"] as string : null);
                            credentials.Add("Password", cred.ContainsKey("Password") ? cred["Password"] as string : null);
                            credentials.Add("ArcGISConnection", TargetApplicationsManager.GetTargetApplicationPortalUrl(SPContext.Current.Site, appDetails.credentialType));
                            // JavaScriptSerializer turns a JSON boolean into a bool, which `as
                            // string` makes null, so the flag must arrive as text such as "true".
                            credentials.Add("AutoSignGuest", cred.ContainsKey("AutoSignGuest") ? cred["AutoSignGuest"] as string : "false");
                            CredentialsManager.SetCredentials(SPContext.Current.Site, credentials, appDetails.credentialType);
                        }
                    }
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Changes only the guest flag: apart from client_id and an optional owner, every field is
        /// re-read from the stored credentials and written back unchanged.
        /// </summary>
        public static void SetAutoSignGuest(string configuration)
        {
            try
            {
                if (!string.IsNullOrEmpty(configuration))
                {
                    var appDetails = _serializer.Deserialize<AppDetails>(configuration);
                    if (appDetails != null && !string.IsNullOrEmpty(appDetails.client_id))
                    {
                        // When the request gives no owner, the stored UserName for that level is
                        // reused.
                        string owner = appDetails.owner ?? TokenProvider.GetCredentialValue(SPContext.Current.Site, "UserName", appDetails.credentialType, false);
                        // The secret always comes from the store, so a stored empty secret stays
                        // empty.
                        string appSecret = TokenProvider.GetCredentialValue(SPContext.Current.Site, "AppSecret", appDetails.credentialType, false);

                        var credentials = new Dictionary<string, string>();
                        credentials.Add("UserName", owner);
                        credentials.Add("AppId", appDetails.client_id);
                        credentials.Add("AppSecret", appSecret);
                        credentials.Add("ArcGISConnection", TargetApplicationsManager.GetTargetApplicationPortalUrl(SPContext.Current.Site, appDetails.credentialType));
                        credentials.Add("AutoSignGuest", appDetails.autoSignGuest ? "true" : "false");
                        CredentialsManager.SetCredentials(SPContext.Current.Site, credentials, appDetails.credentialType);
                    }
                    else
                    {
                        // Without a client_id, the stored user login is rewritten with its
                        // existing user name and password plus the new flag.
                        var cred = _serializer.Deserialize<Dictionary<string, object>>(configuration);
                        if (cred != null)
                        {
                            string owner = appDetails.owner ?? TokenProvider.GetCredentialValue(SPContext.Current.Site, "UserName", appDetails.credentialType, false);
                            string password = TokenProvider.GetCredentialValue(SPContext.Current.Site, "Password", appDetails.credentialType, false);
                            var credentials = new Dictionary<string, string>();
                            credentials.Add("UserName", owner);
                            credentials.Add("Password", password);
                            credentials.Add("ArcGISConnection", TargetApplicationsManager.GetTargetApplicationPortalUrl(SPContext.Current.Site, appDetails.credentialType));
                            credentials.Add("AutoSignGuest", appDetails.autoSignGuest ? "true" : "false");
                            CredentialsManager.SetCredentials(SPContext.Current.Site, credentials, appDetails.credentialType);
                        }
                    }
                }
            }
            catch { throw; }

        }

        /// <summary>
        /// Enum.Parse here is case-sensitive, so "Workflow" or "AppLogin" must match exactly;
        /// numeric text such as "1" parses as AppLogin, and an unknown name throws to the
        /// caller.
        /// </summary>
        public static void DeleteConfiguration(string credentialType)
        {
            try
            {
                if (!string.IsNullOrEmpty(credentialType))
                {
                    PermissionsLevel permissionsLevel = (PermissionsLevel)Enum.Parse(typeof(PermissionsLevel), credentialType);
                    CredentialsManager.DeleteCredentials(SPContext.Current.Site, permissionsLevel);
                }
            }
            catch { throw; }
        }

        public static string GetAllowSigninOverHttp()
        {
            var list = SPContext.Current.Site.RootWeb.Lists[ListConstants.ConfigurationSettingList];
            // First throws when no item has this title; that exception is not caught here.
            var listItem = list.Items.Cast<SPListItem>().First(
                    item1 => Equals(item1[ListConstants.Title], "AllowSignInOverHttpProxy"));
            // An empty value column returns "False"; otherwise the stored text is returned as is.
            return (string)(listItem[ListConstants.ConfigurationSettingList_Value] ?? "False");
        }

        private static Configuration GetConfiguration(PermissionsLevel permissionsLevel)
        {
            var configuration = new Configuration();
            // When the user cannot manage this level, every other field keeps its default and
            // nothing stored is read.
            configuration.canManage = CredentialsManager.CanSetCredentials(SPContext.Current.Site, permissionsLevel);
            if (configuration.canManage)
            {
                try
                {
                    // A failure reading the user name is reported through errorMessage, and the
                    // method continues; the later reads are unguarded and their exceptions reach
                    // the caller.
                    configuration.userName = TokenProvider.GetCredentialValue(SPContext.Current.Site, "UserName", permissionsLevel, true);
                }
                catch (Exception ex)
                {
                    configuration.errorMessage = ex.Message;
                }

                string connection = TokenProvider.GetCredentialValue(SPContext.Current.Site, "ArcGISConnection", permissionsLevel, false);
                string portalUrl = TargetApplicationsManager.GetTargetApplicationPortalUrl(SPContext.Current.Site, permissionsLevel);
                // AppId is read only when the stored connection matches the site's portal URL,
                // ignoring case; credentials saved against another portal leave appId null.
                if (string.Equals(connection, portalUrl, StringComparison.InvariantCultureIgnoreCase))
                {
                    configuration.appId = TokenProvider.GetCredentialValue(SPContext.Current.Site, "AppId", permissionsLevel, false);
                    if (!string.IsNullOrEmpty(configuration.appId))
                    {
                        string appSecret = TokenProvider.GetCredentialValue(SPContext.Current.Site, "AppSecret", permissionsLevel, false);
                        // An AppId with an empty secret blanks userName, which
                        // GetConfigurationsJson treats as having no app login.
                        if (string.IsNullOrEmpty(appSecret))
                            configuration.userName = "";
                    }
                }

                var autoSignGuest = TokenProvider.GetCredentialValue(SPContext.Current.Site, "AutoSignGuest", permissionsLevel, false);
                bool val;
                // Only text that bool.TryParse accepts as true, such as "true" or "True", sets the
                // flag; missing or unparseable values leave it false.
                if (bool.TryParse(autoSignGuest, out val))
                {
                    if (val)
                        configuration.autoSignGuest = true;
                }
            }
            return configuration;
        }
        

        /// <summary>
        /// One serializer instance is shared by all calls of this static class.
        /// </summary>
        static JavaScriptSerializer _serializer = new JavaScriptSerializer();

        class Configurations
        {
            public Configuration appLogin { get; set; }
            public Configuration workflow { get; set; }
        }

        /// <summary>
        /// Property names are lower camel case because they become the JSON keys the settings page
        /// reads.
        /// </summary>
        class Configuration
        {
            public string errorMessage { get; set; }
            public string userName { get; set; }
            public bool canManage { get; set; }
            public string appId { get; set; }
            public bool createAppLoginApp { get; set; }
            public bool autoSignGuest { get; set; }
        }
    }
}
