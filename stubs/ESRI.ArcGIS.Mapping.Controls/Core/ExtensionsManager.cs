// Stand-in for the mapping framework: loads the extension assemblies (downloaded from their URLs) into the assembly
// manager, then calls back.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Reflection;

    public static class ExtensionsManager
    {
        public static void LoadAllExtensions(IEnumerable<string> extensionUrls, EventHandler onCompleted, EventHandler<ExceptionEventArgs> onFailed)
        {
            try
            {
                // Unlike the framework, which downloads extensions asynchronously and calls back
                // later, this stub downloads and loads each URL in turn on the calling thread. As
                // a result, onCompleted or onFailed has already run by the time LoadAllExtensions
                // returns.
                using (var client = new WebClient())
                {
                    foreach (string url in extensionUrls ?? Enumerable.Empty<string>())
                        AssemblyManager.AddAssembly(Assembly.Load(client.DownloadData(url)));
                }
            }
            catch (Exception ex)
            {
                if (onFailed != null)
                    onFailed(null, new ExceptionEventArgs(ex));
                return;
            }
            if (onCompleted != null)
                onCompleted(null, EventArgs.Empty);
        }
    }
}
