// Stand-in for SharePoint's SPUtility (in-memory farm): Redirect builds the target (a _layouts page of the current
// web when asked, the request's Source parameter when UseSource and one is given), checks the target's address when
// asked, adds the query and redirects the response without ending it; TransferToErrorPage ends the request with the
// message as the error page.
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
            // The check is on the address: a query may carry URLs of its own.
            string address = target.Split('?')[0];
            if ((flags & SPRedirectFlags.CheckUrl) != 0 && address.Contains("://") && !address.StartsWith("http://") && !address.StartsWith("https://"))
                return false;
            // Mono's Page.ClientQueryString keeps the leading '?'.
            string query = (queryString ?? string.Empty).TrimStart('?');
            if (query.Length > 0)
                target += (target.Contains("?") ? "&" : "?") + query;
            // An absolute address: Mono's Redirect folds a relative one's '//', also in its query (ExtensionUrl=http://...).
            context.Response.Redirect(new Uri(context.Request.Url, target).AbsoluteUri, false);
            return true;
        }

        // Sends the browser to the error page with the message and ends the request; here the message is the response.
        public static void TransferToErrorPage(string message)
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
                throw new SPException(message);
            context.Response.Clear();
            context.Response.StatusCode = 500;
            context.Response.Write(HttpUtility.HtmlEncode(message));
            context.Response.End();
        }
    }
}
