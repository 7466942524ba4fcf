/*
 * Obtains a portal token from the user name and password stored for the site, through the portal's
 * generateToken REST endpoint. GetToken caches the token in the inherited _token field and
 * refreshes it only when reset is set or no token is held. Guest support is reported when a
 * password is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    internal class UserTokenGenerator : TokenGeneratorBase
    {
        /// <summary>
        /// fields to retrieve from Credentials Manager
        /// </summary>
        internal static string[] _fields =
            new string[] { "UserName", 
            "Password", 
            "ArcGISConnection",
            "AutoSignGuest" };
        
        // constructor
        public UserTokenGenerator()
            : base(_fields)
        {
        }

        /// <summary>
        /// Generate a User Token based of Creds Man user/password
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public override string GetToken(SPSite site, PermissionsLevel credentialType, bool reset = false)
       {
           if (reset)
               _token = null;

           // Null and empty both trigger a fetch, so a failed fetch, which yields null or an empty
           // string, is retried on the next call.
           if (_token == null || String.IsNullOrEmpty(_token))
           {
               _token = GenerateToken(site, _fields, credentialType);
           }
           return _token;
        }

        public override bool GetSupportsGuest(SPSite site, PermissionsLevel permissionsLevel)
        {
            return !String.IsNullOrEmpty(GetCredentialValue(site, "Password", permissionsLevel));
        }

        private static string GenerateToken(SPSite site, string[] fields, PermissionsLevel credentialType)
        {
            string token = String.Empty;
            Dictionary<string, string> credentials = CredentialsManager.GetCredentials(site, fields, credentialType);
            if (credentials != null)
            {
                string userName = credentials.ContainsKey("UserName") ? credentials["UserName"] : null;
                string password = credentials.ContainsKey("Password") ? credentials["Password"] : null;
                string serverUrl = credentials.ContainsKey("ArcGISConnection") ? credentials["ArcGISConnection"] : null;

                //request to generate a token for the server 
                //http://servername.domain.com/portalinstance/sharing/rest/generateToken?username=username&password
                string url = TargetApplicationsManager.GetTargetApplicationPortalUrl(site, credentialType);
                // The request is made only when the portal part of the target application ID
                // equals the stored ArcGISConnection value, ignoring case; otherwise an empty
                // string is returned.
                if (!String.IsNullOrEmpty(url) &&
                    String.Equals(url, serverUrl, StringComparison.InvariantCultureIgnoreCase))
                {
                    url = "https://" + url;
                    string response;
                    try
                    {
                        // The user name, the password and the site URL are escaped into the query
                        // string, with the site URL sent as referer and expiration=20160
                        // requested. Null values are sent as empty strings.
                        string uriToOpen = string.Format("{0}/sharing/rest/generateToken?username={1}&password={2}&f=json&expiration=20160&client=referer&referer={3}", url.Replace("http://", "https://"), Uri.EscapeDataString(userName ?? String.Empty), Uri.EscapeDataString(password ?? String.Empty), Uri.EscapeDataString(site.Url ?? String.Empty));
                        using (WebClient wc = new WebClient())
                        {
                            // UploadString with an empty body sends a POST, while the parameters
                            // stay in the URL. Any network failure returns null.
                            response = wc.UploadString(new Uri(uriToOpen), "");
                        }
                    }
                    catch
                    {
                        return null;
                    }

                    var serializer = new ESRI.ArcGIS.Client.Utils.JavaScriptSerializer();
                    IDictionary<string, object> responseJson = (serializer.DeserializeObject(response) as IDictionary<string, object>);
                    // Only the token key is read, so a response without it, such as an error
                    // object, leaves the empty string. A non-object response makes responseJson
                    // null, and the resulting exception propagates to the caller.
                    foreach (KeyValuePair<string, object> keyValue in responseJson)
                    {
                        //server does not return the expires field
                        if (keyValue.Key == "token")
                        {
                            token = (string)keyValue.Value;
                        }
                    }
                }
            }
            return token;
        }
    }
}
