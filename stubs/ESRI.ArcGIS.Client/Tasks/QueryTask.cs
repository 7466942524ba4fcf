// Stand-in for the mapping client API: runs a query on a map or feature service layer by posting it to
// <url>/query over HTTP and reading the feature-set JSON that comes back.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web.Script.Serialization;

    public class QueryTask
    {
        public QueryTask() { }

        public QueryTask(string url)
        {
            Url = url;
        }

        public string Url { get; set; }

        public string Token { get; set; }

        public FeatureSet Execute(Query query)
        {
            var form = new Dictionary<string, string>
            {
                { "f", "json" },
                { "where", query.Where },
                { "outFields", query.OutFields != null && query.OutFields.Count > 0 ? string.Join(",", query.OutFields) : null },
                { "returnGeometry", query.ReturnGeometry ? "true" : "false" },
                { "token", Token }
            };
            if (query.OutSpatialReference != null)
                form["outSR"] = query.OutSpatialReference.WKID > 0
                    ? query.OutSpatialReference.WKID.ToString()
                    : new JavaScriptSerializer().Serialize(new { wkt = query.OutSpatialReference.WKT });

            var body = new StringBuilder();
            foreach (var pair in form)
                if (pair.Value != null)
                    body.Append(body.Length == 0 ? "" : "&").Append(pair.Key).Append('=').Append(Uri.EscapeDataString(pair.Value));

            var request = (HttpWebRequest)WebRequest.Create(Url.TrimEnd('/') + "/query");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            string json;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                json = reader.ReadToEnd();

            var root = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json) as IDictionary<string, object>;
            if (root == null)
                throw new InvalidOperationException("The query response is not a feature set.");
            if (root.TryGetValue("error", out var error))
            {
                var message = error is IDictionary<string, object> e && e.TryGetValue("message", out var m) ? m as string : null;
                throw new InvalidOperationException(message ?? "The query failed.");
            }
            return FeatureSet.FromDictionary(root);
        }
    }
}
