// Web helpers of the client apps: JSON reading, form posts and reads over HTTP, and the browser's cookies.
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows.Browser;
using System.Windows.Threading;

namespace Miroren
{
    public static class WebUtil
    {
        /// <summary>
        /// The value of the page's cookie with the given name (as the browser gives it, still URL-encoded), or null.
        /// </summary>
        public static string GetCookie(string name)
        {
            var cookies = HtmlPage.Document.Cookies;
            if (string.IsNullOrEmpty(cookies))
                return null;
            foreach (var cookie in cookies.Split(';'))
            {
                var pair = cookie.Split(new[] { '=' }, 2);
                if (pair[0].Trim() == name)
                    return pair.Length > 1 ? pair[1].Trim() : string.Empty;
            }
            return null;
        }

        /// <summary>
        /// Reads a JSON object from the stream with the data contract of T.
        /// </summary>
        public static T ReadObject<T>(Stream stream)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }

        /// <summary>
        /// Posts the form-encoded body to the URL on a worker thread and calls back on the dispatcher with the
        /// answer; a failed request hands on the error answer, or an empty stream when there is none.
        /// </summary>
        public static void PostAsync(string url, string body, Dispatcher dispatcher, Action<Stream> callback)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var result = new MemoryStream();
                try
                {
                    var request = WebRequest.Create(url);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    var bytes = Encoding.UTF8.GetBytes(body ?? "");
                    using (var stream = request.GetRequestStream())
                        stream.Write(bytes, 0, bytes.Length);
                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                        stream.CopyTo(result);
                }
                catch (Exception ex)
                {
                    result.SetLength(0);
                    if (ex is WebException we && we.Response != null)
                        using (var stream = we.Response.GetResponseStream())
                            stream.CopyTo(result);
                }
                result.Position = 0;
                dispatcher.BeginInvoke(DispatcherPriority.Normal, callback, result);
            });
        }

        /// <summary>
        /// Opens the URL for reading; the handler gets the stream (e.Result) or the error (e.Error).
        /// </summary>
        public static void OpenReadAsync(Uri uri, object userState, OpenReadCompletedEventHandler handler)
        {
            var client = new WebClient();
            client.OpenReadCompleted += handler;
            client.OpenReadAsync(uri, userState);
        }
    }
}
