// Stand-in helper (in-memory farm): turns the URL forms SharePoint accepts into paths and splits them.
using System;

namespace Microsoft.SharePoint
{
    internal static class SPUrl
    {
        // Absolute URLs give their path; "/..." stays; anything else is taken relative to the site's root.
        internal static string ToServerRelative(string url, SPSiteData site)
        {
            url = url ?? string.Empty;
            Uri absolute;
            if (Uri.TryCreate(url, UriKind.Absolute, out absolute) && (absolute.Scheme == "http" || absolute.Scheme == "https"))
                return Uri.UnescapeDataString(absolute.AbsolutePath);
            if (url.StartsWith("/"))
                return url;
            return Combine(site.ServerRelativeUrl, url);
        }

        internal static string Combine(string left, string right)
        {
            left = (left ?? string.Empty).TrimEnd('/');
            right = (right ?? string.Empty).TrimStart('/');
            if (right.Length == 0)
                return left.Length == 0 ? "/" : left;
            return left + "/" + right;
        }

        // The path of the URL below the given server-relative root, or null when it is not below it.
        internal static string Below(string serverRelative, string root)
        {
            string r = root.TrimEnd('/');
            string p = serverRelative.TrimEnd('/');
            if (string.Equals(p, r, StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            if (p.StartsWith(r + "/", StringComparison.OrdinalIgnoreCase))
                return p.Substring(r.Length + 1);
            return null;
        }
    }
}
