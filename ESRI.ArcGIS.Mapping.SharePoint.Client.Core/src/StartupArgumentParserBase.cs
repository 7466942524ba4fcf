/*
 * Base of the client apps' startup parsers. The hosting page renders each value it hands to the
 * app in a hidden input and passes the app, as init parameters, the client ID of that input under
 * the value's key. Parse keeps the init parameters and reads the values every app needs (site,
 * root site and web application URLs, SharePoint server version and culture);
 * GetStringValueFromHiddenField reads any other value by its key.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Browser;

    public class StartupArgumentParserBase
    {
        private IDictionary<string, string> initParams;

        /// <summary>
        /// Gets the culture of the hosting site; null when the page gives none.
        /// </summary>
        public CultureInfo Culture { get; private set; }

        public string SiteUrl { get; private set; }

        public string RootSiteUrl { get; private set; }

        public string WebApplicationUrl { get; private set; }

        /// <summary>
        /// Gets the SharePoint version the page reports, such as "2010" or "2013".
        /// </summary>
        public string SharePointServerVersion { get; private set; }

        public virtual void Parse(IDictionary<string, string> initParams)
        {
            this.initParams = initParams;

            SiteUrl = GetStringValueFromHiddenField("SiteUrl");
            RootSiteUrl = GetStringValueFromHiddenField("RootSiteUrl");
            WebApplicationUrl = GetStringValueFromHiddenField("WebApplicationUrl");
            // The hosts write the version's name ("SP2010", "SP2013"); the apps compare the year.
            string version = GetStringValueFromHiddenField("SharePointServerVersion");
            SharePointServerVersion = version != null && version.StartsWith("SP") ? version.Substring(2) : version;

            string culture = GetStringValueFromHiddenField("Culture");
            if (!string.IsNullOrEmpty(culture))
            {
                Culture = new CultureInfo(culture);
            }
        }

        /// <summary>
        /// Returns the value of the hidden input whose client ID the init parameters give under the
        /// key; null when there is no such parameter or input.
        /// </summary>
        protected string GetStringValueFromHiddenField(string key)
        {
            string clientId;
            if (initParams == null || !initParams.TryGetValue(key, out clientId) || string.IsNullOrEmpty(clientId))
            {
                return null;
            }

            HtmlElement hiddenField = HtmlPage.Document.GetElementById(clientId);
            return hiddenField == null ? null : hiddenField.GetAttribute("value");
        }
    }
}
