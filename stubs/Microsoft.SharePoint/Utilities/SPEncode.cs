// Stand-in for SharePoint's encoding helpers (in-memory farm), handing on to System.Web.
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPEncode
    {
        public static string HtmlEncode(string keyword)
        {
            return HttpUtility.HtmlEncode(keyword);
        }

        public static string UrlEncode(string urlToEncode)
        {
            return HttpUtility.UrlEncode(urlToEncode);
        }
    }
}
