/*
 * Keeps service credentials per SPSite and PermissionsLevel behind IStoreProvider. The
 * CredentialsManager static constructor decides once whether SharePoint Foundation is running. The
 * manager then lazily creates one provider, ConfigSettingsListPropertyStorage on Foundation and
 * SecureStoreServiceStorage otherwise, and forwards every call to it.
 * ConfigSettingsListPropertyStorage serializes the credential dictionary to JSON, encrypts it with
 * StringCipher, and stores it in a root folder property of the configuration setting list chosen
 * by permission level. Reading reverses those steps and rejects credentials saved for a different
 * ArcGIS connection.
 */
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.Office.SecureStoreService.Server;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Portal;
using System.Text.RegularExpressions;
namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    /// <summary>
    /// Holds no per-instance state; the two regexes are shared and serve only the URL comparison.
    /// </summary>
    internal class ConfigSettingsListPropertyStorage : IStoreProvider
    {
        private static readonly Regex protocolRegex = new Regex("^(https?://)?", RegexOptions.IgnoreCase);
        private static readonly Regex trailingSlashRegex = new Regex("(/)+$");

        /// <summary>
        /// StringCipher uses this passphrase for both Encrypt and Decrypt, so stored values must be
        /// read with the same passphrase they were written with.
        /// </summary>
        private const string ConfigSettingsListPropertyPhrase = "<CONFIG_SETTINGS_PASSPHRASE>";

        /// <summary>
        /// Returns only the requested fields found in the stored JSON, each via ToString; absent
        /// fields are simply missing. The result is empty when the site, list, storage name,
        /// property or fields is missing, and null when the stored ArcGISConnection differs from
        /// the site's. Any exception becomes FetchingCredentialsFailMessage, including one from a
        /// field name repeated in fields, which makes Add throw.
        /// </summary>
        public Dictionary<string, String> GetCredentials(SPSite site, string[] fields, PermissionsLevel permissionsLevel)
        {
            Dictionary<string, String> result = new Dictionary<string, string>();
            try
            {
                if (site != null && site.RootWeb.ListExists(ListConstants.ConfigurationSettingList) && fields != null)
                {
                    var configSettingList = site.RootWeb.Lists[ListConstants.ConfigurationSettingList];
                    // Levels other than AppLogin and Workflow get no storage name, so nothing is
                    // read and the result stays empty.
                    var storageName = GetStorageName(permissionsLevel);
                    if (configSettingList != null && configSettingList.RootFolder != null && !String.IsNullOrEmpty(storageName))
                    {
                        var encryptedJsonStr = configSettingList.RootFolder.Properties[storageName] as String;
                        if (!String.IsNullOrEmpty(encryptedJsonStr))
                        {
                            var credentialsJsonStr = StringCipher.Decrypt(encryptedJsonStr, ConfigSettingsListPropertyPhrase);
                            if (!String.IsNullOrEmpty(credentialsJsonStr))
                            {
                                JavaScriptSerializer serializer = new JavaScriptSerializer();
                                Dictionary<string, object> fieldMappings =
                                    serializer.DeserializeObject(credentialsJsonStr) as Dictionary<string, object>;
                                if (fieldMappings != null)
                                {
                                    foreach (String field in fields)
                                    {
                                        if (fieldMappings.ContainsKey(field))
                                        {
                                            result.Add(field, fieldMappings[field].ToString());
                                        }
                                    }

                                    // The connection check runs after the fields are copied,
                                    // whichever fields were requested. It applies only when the
                                    // stored JSON has an ArcGISConnection entry.
                                    if (fieldMappings.ContainsKey(SPConstants.SecureStoreServiceArcGisConnection))
                                    {
                                        string configuredURL = fieldMappings[SPConstants.SecureStoreServiceArcGisConnection].ToString();
                                        string siteURL = SharepointUtils.GetArcGISConnectionString(site);

                                        // Trim the trailing slash to compare the 2 URLs for equality
                                        if (!string.Equals(trailingSlashRegex.Replace(protocolRegex.Replace(configuredURL,""), "")
                                        , trailingSlashRegex.Replace(protocolRegex.Replace(siteURL,""), ""), StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // The stored credentials belong to a different connection
                                            return null;
                                        }
                                    }
                                }

                            }
                        }
                    }

                }
            }
            catch 
            {
                // We got the encrypted xml but the decryption failed either not our data or tampered with
                // or we have the wrong cipher text....but we got data, tell the caller there is an error
                  throw new Exception(Strings.FetchingCredentialsFailMessage);
            }
            return result;
        }

        /// <summary>
        /// Replaces the whole stored dictionary for the level, so keys not passed are dropped,
        /// including ArcGISConnection unless the caller includes it. It then calls
        /// ResetTokenGeneratorBySite for the site and level, which happens whenever the list
        /// exists, even when the storage name is null. Nothing happens when the list is missing.
        /// </summary>
        public void SetCredentials(SPSite site, Dictionary<string, String> credentials, PermissionsLevel permissionsLevel)
        {
            if (site.RootWeb.ListExists(ListConstants.ConfigurationSettingList))
            {
                var configSettingList = site.RootWeb.Lists[ListConstants.ConfigurationSettingList];
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var credentialsJsonStr = serializer.Serialize(credentials);
                var storageName = GetStorageName(permissionsLevel);
                if (configSettingList != null && configSettingList.RootFolder != null && !String.IsNullOrEmpty(storageName))
                {
                    configSettingList.RootFolder.Properties[storageName] = StringCipher.Encrypt(credentialsJsonStr, ConfigSettingsListPropertyPhrase);
                    configSettingList.RootFolder.Update();
                }

                TokenProvider.ResetTokenGeneratorBySite(site, permissionsLevel);
            }
        }

        /// <summary>
        /// Removes the level's property and saves the root folder; no token generator reset is made
        /// here.
        /// </summary>
        public void DeleteCredentials(SPSite site, PermissionsLevel permissionsLevel)
        {
            if (site.RootWeb.ListExists(ListConstants.ConfigurationSettingList))
            {
                var configSettingList = site.RootWeb.Lists[ListConstants.ConfigurationSettingList];
                var storageName = GetStorageName(permissionsLevel);
                if (configSettingList != null && configSettingList.RootFolder != null && !String.IsNullOrEmpty(storageName))
                {
                    configSettingList.RootFolder.Properties.Remove(storageName);
                    configSettingList.RootFolder.Update();
                }
            }
            
        }

        /// <summary>
        /// Always true for this storage, whatever the site or level.
        /// </summary>
        public bool CanSetCredentials(SPSite site, PermissionsLevel permissionsLevel)
        {
            return true;
        }

        /// <summary>
        /// Maps AppLogin and Workflow to their property names. Every other level gets null, which
        /// the callers treat as nothing to read or write.
        /// </summary>
        private String GetStorageName(PermissionsLevel permissionsLevel)
        {
            switch (permissionsLevel)
            {
                case PermissionsLevel.AppLogin:
                    return SPConstants.ConfigSettingsAppLoginProperty;
                case PermissionsLevel.Workflow:
                    return SPConstants.ConfigSettingsListPropertyAppName;
            }
            return null;
        }
    }

    /// <summary>
    ///     This class wraps the rule for store selection based
    ///     on SharePoint Foundation or Server and User Profile service availability for
    ///     End User Creds and the Secure Store for App Id and Secret and now AppUserName and AppUserPassword
    /// </summary>
    public static class CredentialsManager
    {
        /// <summary>
        /// Set once by the static constructor and never changed afterwards, so the provider choice
        /// stays the same for the AppDomain's lifetime.
        /// </summary>
        private static readonly bool _isFoundation = false;
        private static IStoreProvider _storeProvider;

        static CredentialsManager()
        {
            _isFoundation = SharepointUtils.IsSharePointFoundation();
        }

        private static IStoreProvider StoreProvider
        {
            // Created on first access and cached in _storeProvider for every later call.
            get
            {
                if (_storeProvider == null)
                {
                    if (_isFoundation)
                    {
                        // Not using secure store service
                        _storeProvider = new ConfigSettingsListPropertyStorage();
                    }
                    else
                    {
                        _storeProvider = new SecureStoreServiceStorage();
                    }
                }

                return _storeProvider;
            }
        }

        /// <summary>
        /// These four static methods forward their arguments unchanged to the selected provider, so
        /// null handling and errors are the provider's.
        /// </summary>
        public static Dictionary<string, String> GetCredentials(SPSite site, string[] fields, PermissionsLevel permissionsLevel)
        {
            return StoreProvider.GetCredentials(site, fields, permissionsLevel);
        }

        public static void SetCredentials(SPSite site, Dictionary<string,String> credentials, PermissionsLevel permissionsLevel)
        {
            StoreProvider.SetCredentials(site, credentials, permissionsLevel);
        }

        public static void DeleteCredentials(SPSite site, PermissionsLevel permissionsLevel)
        {
            StoreProvider.DeleteCredentials(site, permissionsLevel);
        }

        public static bool CanSetCredentials(SPSite site, PermissionsLevel permissionsLevel)
        {
            return StoreProvider.CanSetCredentials(site, permissionsLevel);
        }

        public static bool IsFoundation
        {
            get { return _isFoundation; }
        }
    }
}
