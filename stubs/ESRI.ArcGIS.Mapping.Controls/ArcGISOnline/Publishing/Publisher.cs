// Stand-in for the mapping framework's publishing: posts a file's content to the portal's generate operation
// (<sharingUrl>/content/features/generate) over HTTP and hands the feature collection that comes back to the callback.
namespace ESRI.ArcGIS.Mapping.ArcGISOnline.Publishing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web.Script.Serialization;

    public class Publisher
    {
        readonly string sharingUrl;
        readonly string token;
        readonly bool asynchronous;

        /// <param name="sharingUrl">The portal's sharing URL, e.g. http://host/sharing/.</param>
        /// <param name="token">The token sent with each request, or null.</param>
        /// <param name="asynchronous">False runs each request on the calling thread and calls back before returning.</param>
        public Publisher(string sharingUrl, string token, bool asynchronous)
        {
            this.sharingUrl = sharingUrl;
            this.token = token;
            this.asynchronous = asynchronous;
        }

        /// <param name="fileType">The generate "filetype", e.g. csv.</param>
        /// <param name="text">The file content (isText) or the id of an uploaded item.</param>
        /// <param name="publishParameters">The publishParameters JSON.</param>
        /// <param name="isText">True: text is the file content ("text"); false: text is an item id ("itemid").</param>
        /// <param name="secure">True sends the request over https whatever the sharing URL says.</param>
        public void GenerateFeatures(string fileType, string text, string publishParameters, bool isText, bool secure,
            Action<GenerateFeaturesCompletedEventArgs> callback, object userState)
        {
            var url = sharingUrl.TrimEnd('/') + "/content/features/generate";
            if (secure && url.StartsWith("http:", StringComparison.OrdinalIgnoreCase))
                url = "https:" + url.Substring(5);
            var form = new Dictionary<string, string>
            {
                { "f", "json" },
                { "filetype", fileType },
                { isText ? "text" : "itemid", text },
                { "publishParameters", publishParameters },
                { "token", token }
            };
            if (asynchronous)
                ThreadPool.QueueUserWorkItem(_ => Generate(url, form, callback, userState));
            else
                Generate(url, form, callback, userState);
        }

        static void Generate(string url, IDictionary<string, string> form, Action<GenerateFeaturesCompletedEventArgs> callback, object userState)
        {
            var result = new GenerateFeaturesCompletedEventArgs { UserState = userState };
            try
            {
                var body = new StringBuilder();
                foreach (var pair in form)
                    if (pair.Value != null)
                        body.Append(body.Length == 0 ? "" : "&").Append(pair.Key).Append('=').Append(Uri.EscapeDataString(pair.Value));
                var request = (HttpWebRequest)WebRequest.Create(url);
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
                if (root != null && root.TryGetValue("featureCollection", out var featureCollection) && !root.ContainsKey("error"))
                    result.FeatureCollection = featureCollection;
                else
                    result.ErrorOccured = true;
            }
            catch (Exception ex)
            {
                result.ErrorOccured = true;
                result.Error = ex;
            }
            if (callback != null)
                callback(result);
        }
    }
}
