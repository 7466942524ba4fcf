/*
 * A static entry point that picks one token generator per key, caches it, and forwards token,
 * server-token, credential and guest-support calls to it. The key is the site ID when
 * CredentialsManager.IsFoundation is set and the target application ID otherwise. A new generator
 * is an app generator when the stored credentials contain AppId, a user generator when they
 * contain Password, and none otherwise. Errors are swallowed and become null or false, except that
 * GetCredentialValue can rethrow on request.
 */
using System;
using Microsoft.SharePoint;
using System.Collections.Generic;
using System.Linq;


namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    public static class TokenProvider
    {
        /// <summary>
        /// Singleton token generator
        /// </summary>
        private static Dictionary<string, ITokenGenerator> tokenGeneratorsByTargetApplicationIds = new Dictionary<string, ITokenGenerator>();
        
        /// <summary>
        /// Gets an authentication token (either a user token or app token).
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public static string GetToken(SPSite site, PermissionsLevel permissionsLevel, bool reset = false)
        {
            // Any exception, from choosing the generator or from the token request, results in
            // null.
            try
            {
                ITokenGenerator tokenGenerator = GetTokenGeneratorBySite(site, permissionsLevel);
                if (tokenGenerator != null)
                {
                    return tokenGenerator.GetToken(site, permissionsLevel, reset);
                }
            }
            catch
            {
            }
            
            return null;
        }

        /// <summary>
        /// fetch a token from a particular server
        /// </summary>
        /// <param name="site"></param>
        /// <param name="serverUrl"></param>
        /// <returns></returns>
        public static string GetServerToken(SPSite site, string serverUrl, PermissionsLevel permissionsLevel, bool reset = false)
        {
            try
            {
                ITokenGenerator tokenGenerator = GetTokenGeneratorBySite(site, permissionsLevel);
                if (tokenGenerator != null)
                {
                    // The server-token cache lives in the chosen generator, so it is shared by
                    // every site that maps to the same key.
                    return tokenGenerator.GetServerToken(site, serverUrl, permissionsLevel, reset);
                }
            }
            catch
            {
            }
             
            return null;
        }

        /// <summary>
        /// get credential value for this site
        /// </summary>
       /// <param name="site"></param>
       /// <param name="credentialName"></param>
       /// <returns></returns>
        public static string GetCredentialValue(SPSite site,string credentialName, PermissionsLevel permissionsLevel, bool bubbleErrors = false)
       {
           try
           {
               ITokenGenerator tokenGenerator = GetTokenGeneratorBySite(site, permissionsLevel); 
               if (tokenGenerator != null)
               {
                   return tokenGenerator.GetCredentialValue(site, credentialName, permissionsLevel);
               }
           }
           catch (Exception e)
           {
               // With bubbleErrors set, the original exception is rethrown; otherwise a failure
               // gives null, just like a missing value.
               if (bubbleErrors)
                   throw e;
           }

            return null;
        }

        /// <summary>
        /// Supports guest is only true if AppID, userid or password credential is NOT empty.
        /// </summary>
       /// <param name="site"></param>
       /// <returns></returns>
        public static bool GetSupportsGuest(SPSite site, PermissionsLevel permissionsLevel)
       {
           try
           {
               ITokenGenerator tokenGenerator = GetTokenGeneratorBySite(site, permissionsLevel);
               if (tokenGenerator != null)
               {
                   // Without a generator, or on any error, guest support is reported as false.
                   return tokenGenerator.GetSupportsGuest(site, permissionsLevel);
               }
           }
           catch
           {
           }
           return false;
        }

        /// <summary>
        /// For example, at AppLogin level with portal host/portal, the key is "Esri Maps App Login
        /// (host/portal)" and is shared by every site collection configured for that portal.
        /// </summary>
        private static string GetTokenGeneratorId(SPSite site, PermissionsLevel permissionsLevel)
        {
            string tokenGeneratorId = String.Empty;

            if (CredentialsManager.IsFoundation)
                tokenGeneratorId = site.ID.ToString();
            else
                tokenGeneratorId = TargetApplicationsManager.GetTargetApplicationIdBySite(site, permissionsLevel);

            return tokenGeneratorId;
        }

        /// <summary>
        /// Gets umm... a token generator -- based on whether 
        /// UserName/Password or AppID/Secret fields exist in the credentials manager
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        private static ITokenGenerator GetTokenGeneratorBySite(SPSite site, PermissionsLevel permissionsLevel)
        {
            // A null site yields no generator, which the public methods turn into null or false.
            if (site == null)
                return null;
            
            string tokenGeneratorId = GetTokenGeneratorId(site, permissionsLevel);

            // The cache is checked under the lock but credentials are read outside it, so two
            // threads can each build a generator; only one is stored, and each thread returns the
            // one it built.
            lock (_lock)
            {
                if (tokenGeneratorsByTargetApplicationIds.ContainsKey(tokenGeneratorId))
                    return tokenGeneratorsByTargetApplicationIds[tokenGeneratorId];
            }

            ITokenGenerator tokenGenerator = null;

            Dictionary<string, string> credentials = null;
            
            try
            {
                // The app field set is tried first; if reading it throws, the user field set is
                // tried, and only a second failure throws.
                credentials = CredentialsManager.GetCredentials(site, AppTokenGenerator._fields, permissionsLevel);
            }
            catch
            {
                try
                {
                    credentials = CredentialsManager.GetCredentials(site, UserTokenGenerator._fields, permissionsLevel);
                }
                catch
                {
                    throw new Exception("Failed to instantiate token generator.");
                }
            }

            if (credentials != null)
            {
                // AppId is checked first, so it decides when present. With neither key, no
                // generator is made and nothing is cached, so the lookup repeats on the next call.
                if (credentials.ContainsKey("AppId"))
                {
                    tokenGenerator = new AppTokenGenerator();
                }
                else if (credentials.ContainsKey("Password"))
                {
                    tokenGenerator = new UserTokenGenerator();
                }
            }
            
            lock (_lock)
            {
                // A generator is cached only when it is non-null and no other thread has already
                // stored one for this key.
                if (tokenGenerator != null && !tokenGeneratorsByTargetApplicationIds.ContainsKey(tokenGeneratorId))
                {
                    tokenGeneratorsByTargetApplicationIds.Add(tokenGeneratorId, tokenGenerator);
                }
            }
            return tokenGenerator;
        }


        /// <summary>
        /// Guards every access to the generator dictionary.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// reset the timer on the token generator for this site
        /// </summary>
        /// <param name="site"></param>
        public static void ResetTokenGeneratorBySite(SPSite site, PermissionsLevel permissionsLevel)
        {
            // Removing the generator discards its cached portal and server tokens; a later call
            // builds a fresh one from the current credentials.
            string tokenGeneratorId = GetTokenGeneratorId(site, permissionsLevel);
            lock (_lock)
            {
                if (tokenGeneratorsByTargetApplicationIds.ContainsKey(tokenGeneratorId))
                {
                    tokenGeneratorsByTargetApplicationIds.Remove(tokenGeneratorId);
                }
            }
        }

    }


}
