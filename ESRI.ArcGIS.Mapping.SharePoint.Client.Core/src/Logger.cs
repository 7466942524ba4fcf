/*
 * Provides one shared Logger, created by the static constructor and reached through Instance, with
 * LogError overloads taking an exception or a message.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public class Logger
    {
        public void LogError(System.Exception ex) {}

        public void LogError(string msg) {}

        private static Logger logger;

        static Logger()
        {
            logger = new Logger();
        }

        protected Logger() {}

        public static Logger Instance
        {
            get { return logger; }
        }
    }
}
