// Stand-in for SharePoint's own diagnostics service (in-memory farm): see SPDiagnosticsServiceBase.
namespace Microsoft.SharePoint.Administration
{
    public sealed class SPDiagnosticsService : SPDiagnosticsServiceBase
    {
        private SPDiagnosticsService()
        {
        }

        public static SPDiagnosticsService Local { get { return GetLocal<SPDiagnosticsService>(); } }
    }
}
