// The environment the client apps share: the online portal they sign in to, its connection and proxy
// settings, and the configuration URLs of the helper services.
using System;

namespace Miroren
{
    public static class Five20Environment
    {
        const string DefaultConnection = "http://www.arcgis.com";

        /// <summary>
        /// The online portal: its URLs, the signed-in user and the portal information.
        /// </summary>
        public static ArcGISOnlineEnvironment ArcGISOnline { get; } = new ArcGISOnlineEnvironment();

        /// <summary>
        /// The portal URL, e.g. http://www.arcgis.com. Set before LoadConfig.
        /// </summary>
        public static string ArcGISOnlineConnetion { get; set; }

        /// <summary>
        /// The proxy page that relays requests to the portal. Set before LoadConfig.
        /// </summary>
        public static string ProxyUrl { get; set; }

        public static ConfigurationUrls ConfigurationUrls { get; } = new ConfigurationUrls();

        /// <summary>
        /// Takes the connection and proxy set above into the configuration, then reads the portal
        /// information; ArcGISOnline.Initialized is raised when it has been read (or failed), and
        /// onLoaded, if given, is called after it.
        /// </summary>
        public static void LoadConfig(Action onLoaded)
        {
            if (string.IsNullOrEmpty(ArcGISOnlineConnetion))
                ArcGISOnlineConnetion = DefaultConnection;
            ConfigurationUrls.ProxyServer = ProxyUrl;
            ArcGISOnline.Initialize(ArcGISOnlineConnetion, onLoaded);
        }

        /// <summary>
        /// A portal request goes through the proxy when one is configured, except to www.arcgis.com,
        /// which the clients reach directly.
        /// </summary>
        internal static string GetRequestUrl(string url)
        {
            if (!string.IsNullOrEmpty(ConfigurationUrls.ProxyServer) && (ArcGISOnlineConnetion == null || !ArcGISOnlineConnetion.Contains("www.arcgis.com")))
                return ConfigurationUrls.ProxyServer + "?" + url;
            return url;
        }
    }
}
