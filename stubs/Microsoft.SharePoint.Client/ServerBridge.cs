// Stand-in helper: how the client object model stand-in answers its queries from the in-memory SharePoint stand-in
// (the server object model) where the client sees more than a server member: the web at a URL, a list's display
// form, CAML item queries, folders by URL, and item values as the client sees them (URL fields as FieldUrlValue,
// FileRef server-relative). The client types read the other values straight from their server objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    internal static partial class ServerBridge
    {
        /// <summary>
        /// Queries run one at a time against the in-memory farm.
        /// </summary>
        internal static readonly object SyncRoot = new object();

        /// <summary>
        /// The web whose URL is the longest prefix of the given URL in the site collection at that URL.
        /// </summary>
        internal static SPWeb OpenWeb(string url)
        {
            var site = new SPSite(url);
            string path = Uri.UnescapeDataString(new Uri(url).AbsolutePath).TrimEnd('/');
            SPWeb found = site.RootWeb;
            foreach (SPWeb web in site.AllWebs)
            {
                string webPath = web.ServerRelativeUrl.TrimEnd('/');
                bool below = path.Equals(webPath, StringComparison.OrdinalIgnoreCase)
                    || path.StartsWith(webPath + "/", StringComparison.OrdinalIgnoreCase);
                if (below && webPath.Length > found.ServerRelativeUrl.TrimEnd('/').Length)
                    found = web;
            }
            return found;
        }

        /// <summary>
        /// The display form of the list's items: DispForm.aspx in the list's folder (in Forms for a library).
        /// </summary>
        internal static string GetDefaultDisplayFormUrl(SPList list)
        {
            string folder = list.RootFolder.ServerRelativeUrl.TrimEnd('/');
            return folder + (list.BaseType == SPBaseType.DocumentLibrary ? "/Forms" : string.Empty) + "/DispForm.aspx";
        }

        /// <summary>
        /// The list's items that the query's CAML View element selects (Query, RowLimit), in its folder if it names one.
        /// </summary>
        internal static IEnumerable<SPListItem> GetItems(SPList list, CamlQuery camlQuery)
        {
            var query = new SPQuery();
            if (camlQuery != null && !string.IsNullOrEmpty(camlQuery.ViewXml))
            {
                XElement view = XElement.Parse(camlQuery.ViewXml);
                XElement queryElement = view.Element("Query");
                if (queryElement != null)
                    query.Query = string.Concat(queryElement.Nodes().Select(n => n.ToString()));
                XElement viewFields = view.Element("ViewFields");
                if (viewFields != null)
                    query.ViewFields = string.Concat(viewFields.Nodes().Select(n => n.ToString()));
                XElement rowLimit = view.Element("RowLimit");
                if (rowLimit != null)
                    query.RowLimit = uint.Parse(rowLimit.Value.Trim());
            }
            if (camlQuery != null && !string.IsNullOrEmpty(camlQuery.FolderServerRelativeUrl))
                query.Folder = GetFolder(list.ParentWeb, camlQuery.FolderServerRelativeUrl);
            return list.GetItems(query).Cast<SPListItem>().ToList();
        }

        /// <summary>
        /// The item's values by field internal name, with its ID and its server-relative FileRef.
        /// </summary>
        internal static Dictionary<string, object> GetFieldValues(SPListItem item)
        {
            var values = new Dictionary<string, object>();
            foreach (SPField field in item.Fields)
            {
                object value = item[field.InternalName];
                if (value != null && field.TypeAsString == "URL")
                {
                    var url = value as SPFieldUrlValue ?? new SPFieldUrlValue(value.ToString());
                    value = new FieldUrlValue { Url = url.Url, Description = url.Description };
                }
                values[field.InternalName] = value;
            }
            values["ID"] = item.ID;
            values["FileRef"] = item.Web.ServerRelativeUrl.TrimEnd('/') + "/" + item.Url.TrimStart('/');
            return values;
        }

        internal static SPFolder GetFolder(SPWeb web, string serverRelativeUrl)
        {
            SPFolder folder = web.GetFolder(serverRelativeUrl);
            if (!folder.Exists)
                throw new FileNotFoundException("File Not Found: " + serverRelativeUrl);
            return folder;
        }
    }
}
