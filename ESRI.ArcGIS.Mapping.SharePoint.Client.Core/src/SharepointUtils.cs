/*
 * Client-side SharePoint helpers: remembers the current site and web application URLs (set by each
 * app at startup) and resolves URLs against them, compares site URLs, finds fields by type name,
 * turns view fields into FieldInfo, encodes field names the way SharePoint builds internal names,
 * and builds the CAML queries the providers and layers send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Mapping.Core;
using Microsoft.SharePoint.Client;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public static class SharepointUtils
    {
        private static string currentSiteUrl;
        private static string currentWebAppUrl;

        public static void SetCurrentSiteUrl(string siteUrl)
        {
            currentSiteUrl = siteUrl;
        }

        public static void SetCurrentWebAppUrl(string webAppUrl)
        {
            currentWebAppUrl = webAppUrl;
        }

        /// <summary>
        /// An empty url means the current site; an absolute url is returned as it is; a
        /// server-relative url ("/sites/a") is joined to the web application URL.
        /// </summary>
        public static string GetUrlRelativeToWebApplication(string url)
        {
            if (string.IsNullOrEmpty(url))
                return currentSiteUrl;
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return url;
            return string.Concat((currentWebAppUrl ?? string.Empty).TrimEnd('/'), "/", url.TrimStart('/'));
        }

        /// <summary>
        /// An absolute url is returned as it is; any other is joined to the current site URL.
        /// </summary>
        public static string GetUrlRelativeToCurrentSite(string url)
        {
            if (string.IsNullOrEmpty(url) || Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return url;
            return string.Concat((currentSiteUrl ?? string.Empty).TrimEnd('/'), "/", url.TrimStart('/'));
        }

        public static bool IsCurrentSite(string siteUrl)
        {
            return string.Equals(trimUrl(siteUrl), trimUrl(currentSiteUrl), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the url has the scheme, host and port of the current web application.
        /// </summary>
        public static bool IsUrlWithinCurrentWebApplication(string url)
        {
            Uri uri, webApp;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !Uri.TryCreate(currentWebAppUrl, UriKind.Absolute, out webApp))
                return false;
            return Uri.Compare(uri, webApp, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool IsGUID(string value)
        {
            Guid guid;
            return Guid.TryParse(value, out guid);
        }

        public static Field GetFirstFieldOfTypeName(IEnumerable<Field> fields, string typeName)
        {
            if (fields == null)
                return null;
            return fields.FirstOrDefault(f => f != null && f.TypeAsString == typeName);
        }

        public static Field GetFirstFieldOfTypeName(List list, string typeName)
        {
            return list == null ? null : GetFirstFieldOfTypeName(list.Fields, typeName);
        }

        /// <summary>
        /// Describes a view field by the list field of that internal name; null when the list has none.
        /// </summary>
        public static FieldInfo GetFieldInfoForViewField(string viewFieldName, FieldCollection listFields)
        {
            if (string.IsNullOrEmpty(viewFieldName) || listFields == null)
                return null;
            Field field = listFields.FirstOrDefault(f => f.InternalName == viewFieldName);
            if (field == null)
                return null;
            return new FieldInfo
            {
                Name = field.InternalName,
                DisplayName = field.Title
            };
        }

        /// <summary>
        /// The internal name SharePoint gives a column created under a display name: each space
        /// becomes _x0020_ ("Display Name" gives "Display_x0020_Name").
        /// </summary>
        public static string NormalizeFieldName(string fieldName)
        {
            return fieldName == null ? null : fieldName.Replace(" ", "_x0020_");
        }

        /// <summary>
        /// Turns a view title into the name SharePoint gives the view's page (without ".aspx"):
        /// spaces are dropped ("Stores Map" gives "StoresMap") and the rest is escaped for a URL.
        /// </summary>
        public static string HandleQueryParam(string value)
        {
            return value == null ? null : Uri.EscapeDataString(value.Replace(" ", string.Empty));
        }

        /// <summary>
        /// Builds a query for the given columns (normalized to internal names) with the inner
        /// content of a CAML Query element, such as a view's ViewQuery or a Where clause.
        /// </summary>
        public static CamlQuery BuildCamlQuery(IEnumerable<string> viewFields, string folderServerRelativeUrl, string query, int? rowLimit)
        {
            var viewXml = new StringBuilder("<View>");
            if (!string.IsNullOrEmpty(query))
                viewXml.Append("<Query>").Append(query).Append("</Query>");
            if (viewFields != null)
            {
                viewXml.Append("<ViewFields>");
                foreach (string field in viewFields)
                    viewXml.AppendFormat("<FieldRef Name='{0}' />", NormalizeFieldName(field));
                viewXml.Append("</ViewFields>");
            }
            if (rowLimit.HasValue)
                viewXml.AppendFormat("<RowLimit>{0}</RowLimit>", rowLimit.Value);
            viewXml.Append("</View>");

            var camlQuery = new CamlQuery { ViewXml = viewXml.ToString() };
            if (!string.IsNullOrEmpty(folderServerRelativeUrl))
                camlQuery.FolderServerRelativeUrl = folderServerRelativeUrl;
            return camlQuery;
        }

        private static string trimUrl(string url)
        {
            return string.IsNullOrEmpty(url) ? string.Empty : url.TrimEnd('/');
        }
    }
}
