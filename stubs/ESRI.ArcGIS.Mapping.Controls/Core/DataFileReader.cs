// Stand-in for the mapping framework: reads a provider's data file asynchronously (a URL through WebClient, a local
// path from disk) and calls back on the caller's synchronization context.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Threading;

    internal static class DataFileReader
    {
        public static void ReadAsync(DataFile file, Action<string> onRead, Action<Exception> onFailed)
        {
            if (file.IsUrl)
            {
                var client = new WebClient { Encoding = System.Text.Encoding.UTF8 };
                client.DownloadStringCompleted += (s, e) =>
                {
                    if (e.Error != null)
                        onFailed(e.Error);
                    else
                        onRead(e.Result);
                };
                try
                {
                    client.DownloadStringAsync(new Uri(file.Path, UriKind.RelativeOrAbsolute));
                }
                catch (Exception ex)
                {
                    onFailed(ex);
                }
                return;
            }
            AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
            ThreadPool.QueueUserWorkItem(state =>
            {
                string text = null;
                Exception error = null;
                try
                {
                    text = File.ReadAllText(file.Path);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                operation.PostOperationCompleted(o =>
                {
                    if (error != null)
                        onFailed(error);
                    else
                        onRead(text);
                }, null);
            });
        }
    }
}
