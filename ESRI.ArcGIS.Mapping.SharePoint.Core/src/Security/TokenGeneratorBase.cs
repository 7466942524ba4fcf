/*
 * Shared base for the token generators. Subclasses supply the credential field names and their own
 * GetToken, while this class reads single credential values and keeps a per-server token cache.
 * GetServerToken exchanges the subclass's portal token for a token tied to one server URL and
 * caches it with its expiry in seconds since 1970, guarded by _lock. A timer started in the
 * constructor prunes stale cache entries once a day.
 */
using ESRI.ArcGIS.Mapping.SharePoint.Core.Portal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.SPSecureStore;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Security;
using System.Timers;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    internal abstract class TokenGeneratorBase:ITokenGenerator
    {
        /// <summary>
        /// Users token returned by username/password authentication
        /// SP Owned Credentials Manager access token
        /// </summary>
        protected string _token;

        /// <summary>
        /// fields to retrieve from Credentials Manager
        /// </summary>
        private string[] _fields;

        /// <summary>
        /// read write lock for the serverToken object
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Dictionary of tokens by server Url
        /// </summary>
        private Dictionary<string, TokenInfo> _serverToken = new Dictionary<string, TokenInfo>();

        // constructor
        public TokenGeneratorBase(string[] fields)
        {

            _fields = fields;
            // Each instance starts its own timer, firing every 86,400,000 ms, that is every 24
            // hours. Elapsed runs on a thread-pool thread, which is why the handler takes the
            // lock.
            Timer timerGarbageCollect = new Timer(24 * 60 * 60 * 1000); // every 24 hours
            timerGarbageCollect.Elapsed += new ElapsedEventHandler(
                (object source, ElapsedEventArgs e) =>
                {
                    // The current time in seconds since 1970 UTC, the same unit as
                    // TokenInfo.expires.
                    double timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                    lock (_lock)
                    {
                        // ToList copies the entries so that Remove can run during the loop. An
                        // entry is dropped once its expiry lies more than 1,209,600 seconds (14
                        // days) in the past; one that expired 15 days before the tick goes, and
                        // one that expired 13 days before stays.
                        foreach (var kvp in _serverToken.ToList())
                        {
                            //expiration window is 14 days for some reason
                            //if its behind by more than 14 days, remove it
                            if (timestamp - kvp.Value.expires > (14 * 24 * 60 * 60))
                            {
                                _serverToken.Remove(kvp.Key);
                            }
                        }
                    }
                });
            // Enabling starts the timer, so the first pruning happens 24 hours after construction.
            timerGarbageCollect.Enabled = true;
        }


        public abstract string GetToken(SPSite site, PermissionsLevel permissionsLevel, bool reset = false);

        public abstract bool GetSupportsGuest(SPSite site, PermissionsLevel permissionsLevel);

        /// <summary>
        /// Retrieve token from the credentials manager
        /// </summary>
        /// <param name="site"></param>
        /// <param name="credentialName"></param>
        /// <returns></returns>
        public string GetCredentialValue(SPSite site, string credentialName, PermissionsLevel permissionsLevel)
        {
            // Reads all of this generator's fields each time and returns the requested one, or
            // null when the credentials or the key are absent.
            Dictionary<string, string> credentials = CredentialsManager.GetCredentials(site, this.Fields, permissionsLevel);
            if (credentials != null && credentials.ContainsKey(credentialName))
            {
                return credentials[credentialName];
            }
            return null;
        }

        /// <summary>
        /// Authentication field keys for the token generator
        /// </summary>
        public string[] Fields { get { return _fields; } }

        /// <summary>
        /// A fetch happens when reset is set, when the URL is not cached, or when the cached expiry
        /// is at or before now. A failed fetch returns null and leaves any older entry in place.
        /// The whole check and fetch, network calls included, runs inside the lock, so concurrent
        /// requests for any server wait for each other.
        /// </summary>
        public string GetServerToken(SPSite site, string serverUrl, PermissionsLevel permissionsLevel, bool reset = false)
        {
            lock (_lock)
            {
                if(reset || !_serverToken.ContainsKey(serverUrl) || _serverToken[serverUrl].expires <= (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds)
                {
                    TokenInfo info = FetchServerToken(serverUrl, site, permissionsLevel);
                    if (info != null)
                    {
                        if (_serverToken.ContainsKey(serverUrl))
                        {
                            _serverToken[serverUrl] = info;
                        }
                        else
                        {
                            _serverToken.Add(serverUrl, info);
                        }
                        return info.token;
                    }
                }
                else if( _serverToken.ContainsKey(serverUrl) && _serverToken[serverUrl]!=null)
                {
                    return _serverToken[serverUrl].token;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetch a token for an api call
        /// </summary>
        /// <param name="serverUrl"></param>
        /// <param name="site"></param>
        /// <param name="permissionsLevel"></param>
        /// <returns></returns>
        private TokenInfo FetchServerToken(string serverUrl, SPSite site, PermissionsLevel permissionsLevel)
        {
            string url;
            TokenInfo info = null;
            url = TargetApplicationsManager.GetTargetApplicationPortalUrl(site, permissionsLevel);
            if (!String.IsNullOrEmpty(url))
            {
                url = "https://" + url;
                string serviceUrl = string.Format("{0}/sharing/rest/generateToken", url);
                using (WebClient wc = new WebClient())
                {
                    NameValueCollection values =
                        new NameValueCollection
                            {
                                {"request", "getToken"},
                                {"serverUrl",serverUrl},
                                {"token", GetToken(site,permissionsLevel)},
                                {"referer", System.Environment.MachineName},
                                {"f", "json"}
                            };

                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    byte[] bytes = wc.UploadValues(serviceUrl, "POST", values);
                    string responseText = System.Text.Encoding.UTF8.GetString(bytes);
                    var serializer = new ESRI.ArcGIS.Client.Utils.JavaScriptSerializer();
                    IDictionary<string, object> responseJson = (serializer.DeserializeObject(responseText) as IDictionary<string, object>);

                    // check for our expected response fields
                    if (responseJson.ContainsKey("token") && responseJson.ContainsKey("expires"))
                    {
                        info = new TokenInfo()
                                   {
                                       token = responseJson["token"] as string,
                                       // the response gives the expiry in milliseconds since 1970
                                       expires = Convert.ToDouble(responseJson["expires"]) / 1000,
                                   };

                        // Once a token is obtained, one POST of f=json and the token is sent to
                        // the server URL itself with the same referer; its response is discarded.
                        using (WebClient c = new WebClient())
                        {
                            string parms = string.Format("f=json&token={0}", info.token);
                            c.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                            c.Headers[HttpRequestHeader.Referer] = System.Environment.MachineName;
                            c.UploadString(serverUrl, parms);
                        }
                    }
                }
            }
            return info;
        }
    }
}
