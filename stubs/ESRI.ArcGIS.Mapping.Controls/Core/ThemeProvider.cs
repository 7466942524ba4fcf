// Stand-in for the mapping framework: reads the site theme file the view's colours come from.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Net;

    public class ThemeProvider
    {
        public string ThemeFileUrl { get; set; }

        /// <summary>
        /// The theme file as downloaded by the last GetApplicationTheme.
        /// </summary>
        public byte[] ThemeFile { get; private set; }

        /// <summary>
        /// Downloads the theme file, then calls onCompleted (or onFailed with the error).
        /// </summary>
        public virtual void GetApplicationTheme(object userState, EventHandler onCompleted, EventHandler<ExceptionEventArgs> onFailed)
        {
            var client = new WebClient();
            client.DownloadDataCompleted += (o, e) =>
            {
                if (e.Error != null)
                {
                    if (onFailed != null)
                        onFailed(this, new ExceptionEventArgs(e.Error, userState));
                    return;
                }
                ThemeFile = e.Result;
                if (onCompleted != null)
                    onCompleted(this, EventArgs.Empty);
            };
            client.DownloadDataAsync(new Uri(ThemeFileUrl), userState);
        }
    }
}
