// Stand-in for the mapping client API: posts a form to a REST endpoint over HTTP and reads the JSON answer (used by the
// tasks, and by the framework stand-in's portal publisher).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ESRI.ArcGIS.Mapping.Controls")]

namespace ESRI.ArcGIS.Client.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web.Script.Serialization;

    internal static class RestRequest
    {
        /// <summary>Posts the non-null values with f=json; a JSON "error" answer becomes an exception with its message.</summary>
        public static IDictionary<string, object> Post(string url, IDictionary<string, string> form)
        {
            var body = new StringBuilder("f=json");
            foreach (var pair in form)
                if (pair.Value != null)
                    body.Append('&').Append(pair.Key).Append('=').Append(Uri.EscapeDataString(pair.Value));

            // WebRequest.Create honours prefixes the caller registered for the URL.
            var request = WebRequest.Create(url);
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
                throw new InvalidOperationException("The service answer is not a JSON object.");
            if (root.TryGetValue("error", out var error))
            {
                var message = error is IDictionary<string, object> e && e.TryGetValue("message", out var m) ? m as string : null;
                throw new InvalidOperationException(message ?? "The service request failed.");
            }
            return root;
        }

        /// <summary>Copies a JSON attributes object into the dictionary given, numbers the serializer read as decimal as double.</summary>
        public static void CopyAttributes(object json, IDictionary<string, object> attributes)
        {
            if (json is IDictionary<string, object> values)
                foreach (var pair in values)
                    attributes[pair.Key] = pair.Value is decimal d ? (object)(double)d : pair.Value;
        }

        public static string SpatialReferenceText(ESRI.ArcGIS.Client.Geometry.SpatialReference spatialReference)
        {
            if (spatialReference == null)
                return null;
            return spatialReference.WKID > 0
                ? spatialReference.WKID.ToString()
                : new JavaScriptSerializer().Serialize(new { wkt = spatialReference.WKT });
        }
    }
}
