/*
 * Holds one process-wide location-provider configuration whose user XML is swapped in per request.
 * GetLocationProviderInfos stores the caller's XML before the base lookup runs, and the base
 * lookup reads it back through the UserConfigXml override. StoreCustomLocationProviderInfos
 * replaces that XML with the serialized custom providers. The single instance holds this one
 * field, so whatever XML was stored last is what every caller's next lookup sees.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// Represents a location provider
    /// </summary>
    public sealed class SharePointLocationProvidersConfiguration : LocationProvidersConfiguration
    {
        /// <summary>
        /// Together with the second null check under the lock, volatile keeps any thread from
        /// seeing the reference before construction has finished.
        /// </summary>
        private static volatile SharePointLocationProvidersConfiguration instance;       

        private static object syncRoot = new Object();

        private string userConfigXml;

        private SharePointLocationProvidersConfiguration()
        {
        }

        /// <summary>
        /// Gets a singleton instance of <see cref="SharePointLocationProvidersConfiguration"/>.
        /// </summary>
        /// <value>The an instance of <see cref="SharePointLocationProvidersConfiguration"/>.</value>
        public static SharePointLocationProvidersConfiguration Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new SharePointLocationProvidersConfiguration();
                        }
                    }
                }

                return instance;
            }
        }

        public void GetLocationProviderInfos(string baseUrl, string userConfigXml, Action<IList<LocationProviderInfo>> callback)
        {
            // Must be assigned before the base call, which reads it back through UserConfigXml.
            this.userConfigXml = userConfigXml;
            base.GetLocationProviderInfos(baseUrl, callback);
        }

        protected override string UserConfigXml
        {
            get
            {
                return userConfigXml;
            }
        }

        /// <summary>
        /// Keeps the custom providers as the user configuration XML that the next
        /// GetLocationProviderInfos reads back.
        /// </summary>
        public override void StoreCustomLocationProviderInfos(IEnumerable<LocationProviderInfo> locationProviderInfos)
        {
            // Whatever StoreLocationProviderInfos returns is kept in its string form and
            // overwrites the XML passed by earlier callers.
            userConfigXml = StoreLocationProviderInfos(locationProviderInfos).ToString();
        }

    }
}
