/*
 * Writes error text to the portal's trace log through one diagnostics service that defines its own
 * log area and category. Callers use the static LogError overloads. These reach WriteMessage,
 * which passes the message to the service at Medium severity. The service then writes only when
 * the farm's registered instance has the matching category.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// Generic Logger to log arcgis sharepoint related error messages in ULS(Unified Logging System)
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// One shared service instance, created when Logger is first used, serves every LogError
        /// call.
        /// </summary>
        private static ArcGISDiagnosticService ArcGISSharePointDiagnosticService = new ArcGISDiagnosticService();

        /// <summary>
        /// Logs Exception to Unified Logging System
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="site">SPSite instance</param>
        public static void LogError(Exception ex, SPSite site = null)
        {
            // A null exception is ignored and nothing is written.
            if (ex == null)
                return;

            WriteMessage(ex.Message, ex.ToString(), site);
        }

        /// <summary>
        /// Logs Error Message to Unified Logging System
        /// </summary>
        /// <param name="ex">Error Message</param>
        /// <param name="site">SPSite instance</param>
        public static void LogError(string ex, SPSite site = null)
        {
            // A plain string is logged with the fixed title "Error Message".
            WriteMessage("Error Message", ex, site);
        }

        private static void WriteMessage(string message, string description, SPSite site = null)
        {
           ArcGISSharePointDiagnosticService.LogMessage(TraceSeverity.Medium, message + Environment.NewLine + description);
        }
    }

    /// <summary>
    /// ArcGIS for SharePoint Diagnostic Service
    /// </summary>
    class ArcGISDiagnosticService : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// These names must match the area and category that ProvideAreas declares, or the lookup
        /// in LogMessage finds nothing.
        /// </summary>
        private const string LOG_AREA = "ArcGIS for SharePoint";
        private const string LOG_CATEGORY = "Logger";

        public ArcGISDiagnosticService()
        { }

        public ArcGISDiagnosticService(string name, SPFarm parent)
            : base(name, parent)
        { }

        /// <summary>
        /// GetLocal returns the service instance registered in the local farm, not the instance
        /// created by Logger.
        /// </summary>
        public static ArcGISDiagnosticService Local
        {
            get
            {
                return GetLocal<ArcGISDiagnosticService>();
            }
        }

        /// <summary>
        /// The category is looked up by area and category name on the farm instance. When it is
        /// null, the message is dropped without an error.
        /// </summary>
        public void LogMessage(TraceSeverity traceSeverity, string message)
        {
            var traceCategory = Local.Areas[LOG_AREA].Categories[LOG_CATEGORY];
            if(traceCategory != null)
                Local.WriteTrace(1, traceCategory, traceSeverity, message, null);
        }

        /// <summary>
        /// Declares one area holding one category, with Medium as its default trace severity and
        /// Information as its default event severity.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            var categories = new List<SPDiagnosticsCategory> 
            {
                new SPDiagnosticsCategory(LOG_CATEGORY, TraceSeverity.Medium, 
                    EventSeverity.Information, 1, 2)
            };

            yield return new SPDiagnosticsArea(LOG_AREA, 0, 0, false, categories);
        }
    }
}
