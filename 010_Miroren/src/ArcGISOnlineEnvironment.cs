// The online portal the client apps work with: its sharing URLs, the signed-in user and the portal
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
        /// The sharing REST root of the portal, e.g. http://www.arcgis.com/sharing/rest/.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// The sharing REST root over https, for requests that carry credentials or a token.
        /// </summary>
        public string UrlSecure { get; private set; }

        public ArcGISOnlineUser User { get; private set; }

        public PortalInfo PortalInfo { get; private set; }

        internal void Initialize(string connection, Action onLoaded)
        {
            Url = connection.TrimEnd('/') + "/sharing/rest/";
            UrlSecure = Url.StartsWith("http:", StringComparison.OrdinalIgnoreCase) ? "https:" + Url.Substring(5) : Url;
            var url = Url + "portals/self?f=json";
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
