// The online portal the client apps work with: its secure sharing URL, the signed-in user and the portal
// information (helper services) read at start-up.
using System;

namespace Miroren
{
    public class ArcGISOnlineEnvironment
    {
        public ArcGISOnlineEnvironment()
        {
            User = new ArcGISOnlineUser(this);
        }

        /// <summary>
        /// Raised when the portal information has been read, or could not be read (PortalInfo is then null).
        /// </summary>
        public event EventHandler Initialized;

        /// <summary>
        /// The sharing REST root of the portal over https (e.g. https://www.arcgis.com/sharing/rest/), for
        /// requests that carry credentials or a token.
        /// </summary>
        public string UrlSecure { get; private set; }

        public ArcGISOnlineUser User { get; private set; }

        public PortalInfo PortalInfo { get; private set; }

        internal void Initialize(string connection, Action onLoaded)
        {
            var sharingUrl = connection.TrimEnd('/') + "/sharing/rest/";
            UrlSecure = sharingUrl.StartsWith("http:", StringComparison.OrdinalIgnoreCase) ? "https:" + sharingUrl.Substring(5) : sharingUrl;
            var url = sharingUrl + "portals/self?f=json";
            if (User.IsSignedIn)
                url += "&token=" + Uri.EscapeDataString(User.Token);
            WebUtil.OpenReadAsync(new Uri(Five20Environment.GetRequestUrl(url)), null, (s, e) =>
            {
                PortalInfo = null;
                if (e.Error == null)
                {
                    try
                    {
                        PortalInfo = WebUtil.ReadObject<PortalInfo>(e.Result);
                    }
                    catch (Exception)
                    {
                        // an answer that is not portal information leaves PortalInfo null
                    }
                }
                Initialized?.Invoke(this, EventArgs.Empty);
                onLoaded?.Invoke();
            });
        }
    }
}
