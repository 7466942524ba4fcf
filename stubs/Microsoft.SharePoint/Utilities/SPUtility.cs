// Stand-in for SharePoint's SPUtility (in-memory farm): Redirect builds the target (a _layouts page of the current
// web when asked, the request's Source parameter when UseSource and one is given) and redirects the response
// without ending it.
using System;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            return Redirect(url, flags, context, null);
        }

        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context, string queryString)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            string target = url ?? string.Empty;
            string source = null;
            if ((flags & SPRedirectFlags.UseSource) != 0)
            {
                try
                {
                    source = context.Request.QueryString["Source"];
                }
                catch (HttpException)
                {
                }
            }
            if (!string.IsNullOrEmpty(source) && (source.StartsWith("/") || (flags & SPRedirectFlags.Trusted) != 0))
            {
                target = source;
            }
            else if ((flags & (SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.RelativeToLocalizedLayoutsPage)) != 0)
            {
                string web = SPContext.Current == null || SPContext.Current.Web == null ? string.Empty : SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/');
                target = web + "/_layouts/" + target.TrimStart('/');
            }
            if (!string.IsNullOrEmpty(queryString))
                target += (target.Contains("?") ? "&" : "?") + queryString;
            if ((flags & SPRedirectFlags.CheckUrl) != 0 && target.Contains("://") && !target.StartsWith("http://") && !target.StartsWith("https://"))
                return false;
            context.Response.Redirect(target, false);
            return true;
        }

        // Sends the browser to the error page with the message; here the message is written as the response.
        public static void TransferToErrorPage(string message)
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
                throw new SPException(message);
            context.Response.StatusCode = 500;
            context.Response.Write(HttpUtility.HtmlEncode(message));
        }
    }
}
