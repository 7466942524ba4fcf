/*
 * Obtains an application token through the OAuth 2.0 client credentials flow, using the app ID and
 * secret stored for the site. GetToken caches the token in the inherited _token field and requests
 * a new one only when reset is set or no token is held. A failed request yields null or an empty
 * string, so the next call tries again. Guest support depends only on whether an app secret is
 * stored.
 */
using System.Net;
using System.Web.Script.Serialization;
using System.Text;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Portal;
using System.Collections.Specialized;
using System.Collections.Generic;
using System;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    internal class AppTokenGenerator : TokenGeneratorBase
    {
        /// <summary>
        /// fields to retrieve from Credentials Manager
        /// </summary>
        internal static string[] _fields =
            new string[] { "UserName",
            "AppId",
            "AppSecret",
            "ArcGISConnection",
            "AutoSignGuest" };

        // constructor
        public AppTokenGenerator()
            : base(_fields)
        {
        }

        /// <summary>
        /// Get an application Token for this server
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public override string GetToken(SPSite site, PermissionsLevel permissionsLevel, bool reset = false)
        {
            // Reset clears the cache first, so the check below always fetches a fresh token.
            if(reset)
                _token = null;

            // One token is held per instance and returned to every later caller, whatever site or
            // permissions level they pass.
            if (_token == null || String.IsNullOrEmpty(_token))
            {
                _token = GetOAuthAppToken(site, _fields, permissionsLevel);
            }
            return _token;
        }

        public override bool GetSupportsGuest(SPSite site, PermissionsLevel permissionsLevel)
       {
           // True when an AppSecret value is stored; no token request is made.
           return !String.IsNullOrEmpty(GetCredentialValue(site, "AppSecret", permissionsLevel));
       }

        /// <summary>
        /// Implements the OAuth 2.0 Client credentials authentication mechanism to exchange your app credentials
        /// with the server for a time-limited access token that can be used to make authenticated requests to secured Portal resources
        /// </summary>
        /// <param name="site"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        private static string GetOAuthAppToken(SPSite site, string[] fields, PermissionsLevel permissionsLevel)
       {
           string token = String.Empty;
           // Null credentials leave the token as an empty string rather than null.
           Dictionary<string, string> credentials = CredentialsManager.GetCredentials(site, fields, permissionsLevel);
           if (credentials != null)
           {
               string appId = credentials.ContainsKey("AppId") ? credentials["AppId"] : null;
               string appSecret = credentials.ContainsKey("AppSecret") ? credentials["AppSecret"] : null;
               string serverUrl = credentials.ContainsKey("ArcGISConnection") ? credentials["ArcGISConnection"] : null;

               string url = TargetApplicationsManager.GetTargetApplicationPortalUrl(site, permissionsLevel);

               // The request is sent only when the portal part of the target application ID equals
               // the stored ArcGISConnection value, ignoring case, and both app ID and secret are
               // set; otherwise an empty string is returned. That portal part has no scheme or
               // trailing slash, so a stored value with either does not match.
               if (!String.IsNullOrEmpty(url) &&
                    String.Equals(url, serverUrl, StringComparison.InvariantCultureIgnoreCase) &&
                    !String.IsNullOrEmpty(appSecret) && !String.IsNullOrEmpty(appId))
               {
                   // The portal part carries no scheme, so https is always used and the endpoint
                   // becomes that host and path followed by /sharing/oauth2/token.
                   url = "https://" + url;
                   string serviceUrl = string.Format("{0}/sharing/oauth2/token", url);
                   try
                   {
                       using (WebClient wc = new WebClient())
                       {
                           NameValueCollection values =
                               new NameValueCollection
                                   {
                                       {"client_id", appId},
                                       {"client_secret",appSecret},
                                       {"grant_type","client_credentials"},
                                   };

                           // A form-encoded POST of client_id, client_secret and
                           // grant_type=client_credentials. The UTF-8 response is parsed as JSON,
                           // and access_token is read if present.
                           wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                           byte[] bytes = wc.UploadValues(serviceUrl, "POST", values);
                           string responseText = System.Text.Encoding.UTF8.GetString(bytes);
                           var serializer = new ESRI.ArcGIS.Client.Utils.JavaScriptSerializer();
                           IDictionary<string, object> responseJson = (serializer.DeserializeObject(responseText) as IDictionary<string, object>);

                           // A response without access_token, such as an error object, leaves the
                           // token empty. A non-object response makes responseJson null, and the
                           // exception that follows is caught below.
                           if (responseJson.ContainsKey("access_token"))
                           {
                               token = responseJson["access_token"] as string;
                           }
                        }
                   }
                   catch
                   {
                       // A network or parsing failure returns null, unlike the empty string
                       // returned when the preconditions fail; both make GetToken fetch again on
                       // its next call.
                       return null;
                   }
              }
          }
          return token;
      }

    }

}
