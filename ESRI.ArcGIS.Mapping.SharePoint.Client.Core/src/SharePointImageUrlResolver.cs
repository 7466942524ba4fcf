/*
 * Resolves image URLs against SharePoint: a leading slash resolves from the web application,
 * anything else from the current site, and null or empty passes through unchanged.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using ESRI.ArcGIS.Mapping.Core;

    public class SharePointImageUrlResolver : IUrlResolver
    {
        public string ResolveUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            if (url.StartsWith("/", System.StringComparison.Ordinal))
            {
                return SharepointUtils.GetUrlRelativeToWebApplication(url);
            }
            else
            {
                return SharepointUtils.GetUrlRelativeToCurrentSite(url);
            }
        }
    }
}
