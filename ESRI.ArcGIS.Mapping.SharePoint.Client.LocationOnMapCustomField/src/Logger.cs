/*
 * Creates one shared Logger in the static constructor and exposes it through Instance. Both
 * LogError overloads ignore their argument, so calls record nothing and never throw.
 */
using System;
using System.Windows.Threading;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public class Logger
    {
        private static Logger logger;

        static Logger()
        {
            logger = new Logger();
        }

        protected Logger()
        { }

        public static Logger Instance
        {
            get
            {
                return logger;
            }
        }

        public void LogError(System.Exception ex)
        {
            // do nothing here
        }

        public void LogError(string msg)
        {
            // do nothing here
        }

    }
}
