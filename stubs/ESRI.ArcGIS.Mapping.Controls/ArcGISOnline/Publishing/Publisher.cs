// Stand-in for the mapping framework's publishing: posts a file's content to the portal's generate operation
// (<sharingUrl>/content/features/generate) over HTTP (the client API's RestRequest) and hands the feature collection
// that comes back to the callback.
namespace ESRI.ArcGIS.Mapping.ArcGISOnline.Publishing
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using ESRI.ArcGIS.Client.Tasks;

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
                var root = RestRequest.Post(url, form);
                if (root.TryGetValue("featureCollection", out var featureCollection))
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
