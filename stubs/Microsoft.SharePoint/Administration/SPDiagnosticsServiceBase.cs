// Stand-in for SharePoint's diagnostics (ULS trace log) service base (in-memory farm). GetLocal<T> returns the
// farm's instance of the service, registering one on first use as installing the solution would. Traces that are
// written are kept in WrittenTraces (for a host or test to read) and passed to System.Diagnostics.Trace.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public abstract class SPDiagnosticsServiceBase : SPService
    {
        private static readonly List<string> written = new List<string>();
        private SPDiagnosticsAreaCollection areas;

        protected SPDiagnosticsServiceBase()
        {
        }

        protected SPDiagnosticsServiceBase(string name, SPFarm farm) : base(name, farm)
        {
        }

        public static IList<string> WrittenTraces
        {
            get
            {
                lock (written)
                {
                    return written.ToList();
                }
            }
        }

        public static T GetLocal<T>() where T : SPDiagnosticsServiceBase
        {
            SPFarm farm = SPFarm.Local;
            lock (farm.Services)
            {
                T service = farm.Services.GetValue<T>(null);
                if (service == null)
                {
                    service = (T)Activator.CreateInstance(typeof(T), true);
                    farm.Services.Add(service);
                }
                return service;
            }
        }

        public SPDiagnosticsAreaCollection Areas
        {
            get { return areas ?? (areas = new SPDiagnosticsAreaCollection(ProvideAreas() ?? Enumerable.Empty<SPDiagnosticsArea>())); }
        }

        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            return Enumerable.Empty<SPDiagnosticsArea>();
        }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            // This stub writes every severity except None, whatever the category's TraceSeverity
            // is set to; SharePoint drops traces that are less severe than the category's trace
            // level.
            if (severity == TraceSeverity.None)
                return;
            string message = data == null || data.Length == 0 ? output : string.Format(CultureInfo.InvariantCulture, output, data);
            string line = string.Format(CultureInfo.InvariantCulture, "{0}/{1} {2} {3}: {4}",
                category == null || category.Area == null ? string.Empty : category.Area.Name,
                category == null ? string.Empty : category.Name, severity, id, message);
            lock (written)
            {
                written.Add(line);
            }
            System.Diagnostics.Trace.WriteLine(line);
        }
    }
}
