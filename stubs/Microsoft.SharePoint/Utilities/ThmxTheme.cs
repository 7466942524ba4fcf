// Stand-in for SharePoint's theme support: the url of the theme a web applies, kept in the web's properties.
namespace Microsoft.SharePoint.Utilities
{
    public class ThmxTheme
    {
        public static string GetThemeUrlForWeb(SPWeb web)
        {
            return web.AllProperties["vti_themedcssfolderurl"] as string;
        }
    }
}
