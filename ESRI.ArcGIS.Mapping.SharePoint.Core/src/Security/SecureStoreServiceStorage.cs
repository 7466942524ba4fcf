/*
 * Stores, reads and removes per-site credentials as a group target application in the SharePoint
 * Secure Store, running each public operation with elevated privileges. A site and permission
 * level are turned into a target application id by TargetApplicationsManager, and that id keys
 * every vault call. SetCredentials creates the application on first use, or deletes and recreates
 * it when its field list no longer matches, then writes the values in dictionary order.
 * GetCredentials reads them back by position, so read and write must agree on that order. Vault
 * handles are created lazily from the central administration service context and cached per
 * instance.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using System;
using System.Web.Security;
using System.Collections.Generic;
using Microsoft.BusinessData.Infrastructure.SecureStore;
using Microsoft.Office.SecureStoreService.Server;
using System.Security;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    class SecureStoreServiceStorage : IStoreProvider
    {
        /// <summary>
        /// Field names listed here are created as masked fields in the target application; every
        /// other field name is stored unmasked.
        /// </summary>
        private static string[] passwordsList = new string[] { "AppSecret", "Password" };
        /// <summary>
        /// Created on first use by the SecureStore property and reused for the life of this
        /// instance.
        /// </summary>
        private ISecureStore _secureStore;
        private ISecureStoreProvider _secureStoreProvider;

        /// <summary>
        /// Returns an empty dictionary when the site is null, or when the target application or its
        /// credentials do not exist yet.
        /// </summary>
        public Dictionary<string, string> GetCredentials(SPSite site, string[] fields, PermissionsLevel permissionsLevel)
        {
            Exception error = null;
            Dictionary<string, string> credentialMap = new Dictionary<string, string>();

            // The delegate cannot throw to the caller directly, so a vault error is stored in a
            // captured variable and rethrown after elevation ends.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    if (site != null)
                    {
                        string targetApplicationId = TargetApplicationsManager.GetTargetApplicationIdBySite(site, permissionsLevel);
                        using (SecureStoreCredentialCollection credentialCollection = SecureStoreProvider.GetCredentials(targetApplicationId))
                        {
                            // Values are matched to names by position: fields[i] takes the i-th
                            // stored credential. This matches only when the caller passes names in
                            // the order SetCredentials wrote them, which is the enumeration order
                            // of its dictionary.
                            for (int i = 0; i < fields.Length; i++)
                            {
                                string credentialKey = fields[i];
                                ISecureStoreCredential credential = credentialCollection[i];
                                string credentialValue = GetStringFromSecureString(credential.Credential);
                                credentialMap.Add(credentialKey, credentialValue);
                            }
                        }
                    }
                }
                catch (SecureStoreTargetApplicationNotFoundException)
                {
                }
                catch (SecureStoreCredentialsNotFoundException)
                {
                }
                catch (SecureStoreException ex)
                {
                    // Only the message is kept; the rethrown exception is a plain Exception
                    // without the original type or stack.
                    error = new Exception(ex.Message);
                }
            });

            if (error != null)
            {
                throw error;
            }
            return credentialMap;
        }


        /// <summary>
        /// Writes every entry of fields as one group credential set for the site and permission
        /// level. Exceptions inside the block are captured and rethrown after elevation ends.
        /// </summary>
        public void SetCredentials(SPSite site, Dictionary<string, string> fields, PermissionsLevel permissionsLevel)
        {
            Exception error = null;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                string targetApplicationId = TargetApplicationsManager.GetTargetApplicationIdBySite(site, permissionsLevel);
                TargetApplication application = GetApplication(targetApplicationId);
                try
                {
                    // First write for this site and level: the application is created with one
                    // field per dictionary key.
                    if (application == null)
                    {
                        CreateTargetApplication(targetApplicationId, fields);
                    }
                    else
                    {
                        bool doDeleteApp = false;
                        IList<TargetApplicationField> appFields = SecureStore.GetApplicationFields(targetApplicationId);

                        if (appFields != null)
                        {
                            foreach (var appField in appFields)
                            {
                                // Recreation happens when an existing field is absent from
                                // the new keys. For example, stored fields User and Password with
                                // new keys User and AppSecret gives Password missing, so the
                                // application is deleted and rebuilt with User and AppSecret. New
                                // keys added beside all existing fields are caught by the count check.
                                if (!fields.ContainsKey(appField.Name))
                                {
                                    doDeleteApp = true;
                                    break;
                                }
                            }
                        }
                        if (doDeleteApp || (appFields != null && appFields.Count != fields.Count))
                        {
                            // DeleteCredentials resolves the same target application id and
                            // removes it before CreateTargetApplication builds it again under the
                            // same id.
                            DeleteCredentials(site, permissionsLevel);
                            CreateTargetApplication(targetApplicationId, fields);
                        }
                    }
                    // Unsafe updates on the root web are allowed for the duration of the write and
                    // restored when the scope is disposed.
                    using (AllowUnsafeUpdateScope allowUnsafeUpdateScope = new AllowUnsafeUpdateScope(site.RootWeb))
                    {
                        List<ISecureStoreCredential> credentials = new List<ISecureStoreCredential>();
                        foreach (KeyValuePair<string, string> field in fields)
                        {
                            // Values are added in dictionary order, which is also the order
                            // GetTargetApplicationFields used to define the fields, so each value
                            // lands in its matching field.
                            credentials.Add(new SecureStoreCredential(MakeSecureString(field.Value), SecureStoreCredentialType.Generic));
                        }
                        using (SecureStoreCredentialCollection credentialCollection = new SecureStoreCredentialCollection(credentials))
                        {
                            SecureStore.SetGroupCredentials(targetApplicationId, credentialCollection);
                        }
                    }
                    // Runs only after a successful write, so tokens built from the old credentials
                    // are regenerated for this site and level.
                    TokenProvider.ResetTokenGeneratorBySite(site, permissionsLevel);
                }
                catch (Exception ex)
                {
                    error = ex;
                }

            });

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Removes the whole target application, with all its fields and stored values, if it
        /// exists; a failure is rethrown after elevation ends.
        /// </summary>
        public void DeleteCredentials(SPSite site, PermissionsLevel permissionsLevel)
        {
            Exception error = null;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                string targetApplicationId = TargetApplicationsManager.GetTargetApplicationIdBySite(site, permissionsLevel);
                try
                {
                    if (GetApplication(targetApplicationId) != null)
                    {
                        SecureStore.DeleteApplication(targetApplicationId);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Reports false only when reading the target application raises a Secure Store error other
        /// than a missing application or missing credentials. A missing application counts as
        /// changeable, because SetCredentials will create it.
        /// </summary>
        public bool CanSetCredentials(SPSite site, PermissionsLevel permissionsLevel)
        {
            bool canManage = true;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    string targetApplicationId = TargetApplicationsManager.GetTargetApplicationIdBySite(site, permissionsLevel);
                    // The result is not used; the call only tests whether the vault answers for
                    // this id.
                    TargetApplication ta = SecureStore.GetApplication(targetApplicationId);

                }
                catch (SecureStoreTargetApplicationNotFoundException)
                { }
                catch (SecureStoreCredentialsNotFoundException)
                { }
                catch (SecureStoreException)
                {
                    canManage = false;
                }
            });
            return canManage;

        }


        /// <summary>
        /// Copies the secure string into an unmanaged BSTR to read it as a normal string. The BSTR
        /// is freed in the finally block, whether or not reading it succeeds. Null input returns
        /// null.
        /// </summary>
        private string GetStringFromSecureString(System.Security.SecureString secureString)
        {
            if (secureString == null)
            {
                return null;
            }

            IntPtr value = IntPtr.Zero;
            try
            {
                value = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(secureString);
                return System.Runtime.InteropServices.Marshal.PtrToStringBSTR(value);
            }
            finally
            {
                if (value != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeBSTR(value);
                }
            }
        }

        #region Secure Store

        /// <summary>
        /// Connects through a new service proxy using the central administration service context,
        /// which all sites share, rather than the requesting site's context.
        /// </summary>
        private ISecureStore SecureStore
        {
            get
            {
                if (_secureStore == null)
                {
                    SPServiceContext ss = GetSPServiceContext();
                    SecureStoreServiceProxy secureStoreServiceProxy = new SecureStoreServiceProxy();
                    _secureStore = secureStoreServiceProxy.GetSecureStore(ss);
                }
                return _secureStore;
            }
        }

        private ISecureStoreProvider SecureStoreProvider
        {
            get
            {
                if (_secureStoreProvider == null)
                {
                    // The provider must also implement ISecureStoreServiceContext, because its
                    // context is set through that interface right after creation.
                    _secureStoreProvider = SecureStoreProviderFactory.Create();
                    if (_secureStoreProvider == null)
                    {
                        throw new InvalidOperationException("Unable to get an ISecureStoreProvider");
                    }
                    ISecureStoreServiceContext context = _secureStoreProvider as ISecureStoreServiceContext;
                    context.Context = GetSPServiceContext();
                }
                return _secureStoreProvider;
            }
        }

        /// <summary>
        /// The current user alone administers the new application. The current user plus the
        /// application pool accounts are its members, so all of them share the single credential
        /// set of a Group application.
        /// </summary>
        private void CreateTargetApplication(string targetApplicationId, Dictionary<string, string> credentials)
        {
            // GetCurrentUserClaim requires SPContext.Current, so this method only works inside a
            // web request.
            IList<SecureStoreServiceClaim> targetApplicationAdmins = new List<SecureStoreServiceClaim>() { GetCurrentUserClaim() };

            List<SecureStoreServiceClaim> claims = new List<SecureStoreServiceClaim>() { GetCurrentUserClaim() };
            List<SecureStoreServiceClaim> systemClaims = GetAppPoolClaims();
            if (null != systemClaims && systemClaims.Count > 0)
                claims.AddRange(systemClaims);
            TargetApplicationClaims fieldClaims = new TargetApplicationClaims(targetApplicationAdmins, claims, null);

            Microsoft.Office.SecureStoreService.Server.TargetApplication ta = new Microsoft.Office.SecureStoreService.Server.TargetApplication(
                                                targetApplicationId,
                                                TargetApplicationsManager.GetTargetApplicationDisplayName(targetApplicationId),
                                                SPContext.Current.Web.CurrentUser.Email,
                                                0,
                                                TargetApplicationType.Group,
                                                null);

            SecureStore.CreateApplication(ta, GetTargetApplicationFields(credentials), fieldClaims);
        }

        private SecureStoreServiceClaim GetCurrentUserClaim()
        {
            SPClaim claim = SPClaimProviderManager.Local.ConvertSPUserToClaim(SPContext.Current.Web.CurrentUser);
            return new SecureStoreServiceClaim(claim);
        }

        /// <summary>
        /// Collects claims for the current web application's pool account and for every
        /// non-central-administration web application in the farm. Duplicates by value, type and
        /// issuer are skipped, so accounts shared by several pools appear once.
        /// </summary>
        private List<SecureStoreServiceClaim> GetAppPoolClaims()
        {
            List<SecureStoreServiceClaim> claims = new List<SecureStoreServiceClaim>();
            string userName = SPContext.Current.Site.WebApplication.ApplicationPool.Username;
            SPClaim claim = GetClaimByUserName(userName);
            if (null != claim)
            {
                claims.Add(new SecureStoreServiceClaim(claim));
            }
            try
            {
                SPServiceCollection services = SPFarm.Local.Services;
                foreach (SPService service in services)
                {
                    // Each service has its own try block, so a failure reading one service's web
                    // applications does not stop the scan of the others.
                    try
                    {
                        if (service is SPWebService)
                        {
                            SPWebService webService = (SPWebService)service;
                            foreach (SPWebApplication spWebApp in webService.WebApplications)
                            {
                                if (spWebApp.IsAdministrationWebApplication)
                                    continue;
                                userName = spWebApp.ApplicationPool.Username;
                                claim = GetClaimByUserName(userName);
                                if (null != claim)
                                {
                                    SecureStoreServiceClaim ssc = new SecureStoreServiceClaim(claim);
                                    if (null != ssc && !claims.Exists(c => c.ClaimValue == ssc.ClaimValue && c.ClaimType == ssc.ClaimType && c.ClaimIssuer == ssc.ClaimIssuer))
                                        claims.Add(ssc);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return claims;
        }

        /// <summary>
        /// Returns null for an empty name or when both conversions fail.
        /// </summary>
        private SPClaim GetClaimByUserName(string userName)
        {
            SPClaim claim = null;
            if (!string.IsNullOrEmpty(userName))
            {
                try
                {
                    // EnsureUser adds the account to the current web if it is not already a user
                    // there, then converts that user to a claim.
                    SPUser user = SPContext.Current.Web.EnsureUser(userName);
                    claim = SPClaimProviderManager.Local.ConvertSPUserToClaim(user);
                }
                catch
                {
                    try
                    {
                        // Fallback when the account cannot be resolved as a site user: the name is
                        // read directly as a Windows SAM account name.
                        claim = SPClaimProviderManager.Local.ConvertIdentifierToClaim(userName, SPIdentifierTypes.WindowsSamAccountName);
                    }
                    catch { }
                }
            }
            return claim;
        }
        
        /// <summary>
        /// A missing application returns null instead of throwing; other Secure Store errors still
        /// reach the caller.
        /// </summary>
        private TargetApplication GetApplication(string targetApplicationId)
        {
            try
            {
                return SecureStore.GetApplication(targetApplicationId);
            }
            catch (SecureStoreServiceTargetApplicationNotFoundException ex)
            {
                string message = ex.Message;
                // it's okay.
            }
            return null;
        }

        /// <summary>
        /// Builds one Generic field per key in dictionary order, masked when the key is in
        /// passwordsList. For example, keys Username and Password give Username unmasked and
        /// Password masked. A null or empty dictionary yields an empty list.
        /// </summary>
        private IList<TargetApplicationField> GetTargetApplicationFields(Dictionary<string, string> credentials)
        {
            IList<TargetApplicationField> targetApplicationFields = new List<TargetApplicationField>();

            if (credentials != null && credentials.Count > 0)
            {
                foreach (string credentialKey in credentials.Keys)
                {
                    targetApplicationFields.Add(new TargetApplicationField(credentialKey, Array.IndexOf(passwordsList, credentialKey) >= 0, SecureStoreCredentialType.Generic));
                }
            }

            return targetApplicationFields;
        }

        /// <summary>
        /// Returns true unless a field is named exactly Password, so an empty list also returns
        /// true.
        /// </summary>
        private bool IsCurrentApplicationOAuth(IList<TargetApplicationField> fields)
        {
            bool isOAuth = true;
            for (int i = 0; i < fields.Count; i++)
            {
                TargetApplicationField field = fields[i];
                if (field.Name == "Password")
                {
                    isOAuth = false;
                    break;
                }
            }
            return isOAuth;
        }

        /// <summary>
        /// Gets the central admin SPServiceContext
        /// </summary>
        /// <returns></returns>
        private static SPServiceContext GetSPServiceContext()
        {
            SPWebApplication webApp = SPAdministrationWebApplication.Local;

            if (webApp == null)
            {
                throw new InvalidProgramException("Unable to get the admin web app");
            }
            // The central administration address in the default zone is used to open its site
            // collection.
            Uri responseUri = webApp.GetResponseUri(SPUrlZone.Default);

            if (responseUri != null)
            {
                // The context is taken while the site is open; the site is disposed when the using
                // block exits, after the context is returned.
                using (SPSite site = webApp.Sites[responseUri.AbsoluteUri])
                {
                    return SPServiceContext.GetContext(site);
                }
            }
            else
            {
                throw new InvalidProgramException("Unable to get Central Admin Site.");
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Same BSTR round trip as GetStringFromSecureString, without the null check or the
        /// zero-pointer test before freeing.
        /// </summary>
        private string ToClrString(SecureString secureString)
        {
            IntPtr bstr = Marshal.SecureStringToBSTR(secureString);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.FreeBSTR(bstr);
            }
        }

        /// <summary>
        /// Null input returns null, which SetCredentials then passes as the credential value.
        /// </summary>
        private SecureString MakeSecureString(string str)
        {
            if (str == null)
            {
                return null;
            }
            SecureString ss = new SecureString();
            char[] chars = str.ToCharArray();
            for (int x = 0; x < chars.Length; x++)
            {
                ss.AppendChar(chars[x]);
                // Each character in the temporary array is overwritten once it has been appended,
                // so that copy does not keep the plain text.
                chars[x] = '0';
            }
            return ss;
        }

        #endregion
    }
}
