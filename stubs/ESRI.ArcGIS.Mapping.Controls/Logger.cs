// Stand-in for the mapping framework's error log: it writes each error to the trace listeners.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Diagnostics;

    public class Logger
    {
        private static readonly Logger instance = new Logger();

        public static Logger Instance
        {
            get { return instance; }
        }

        public void LogError(Exception ex)
        {
            Trace.TraceError("{0}", ex);
        }
    }
}
