// Stand-in for SharePoint's event log severity levels (in-memory farm).
namespace Microsoft.SharePoint.Administration
{
    public enum EventSeverity
    {
        None = 0, ErrorServiceUnavailable = 10, ErrorSecurityBreach = 20, ErrorCritical = 30, Error = 40,
        Warning = 50, FailureAudit = 60, Information = 80, Success = 90, SuccessAudit = 100, Verbose = 1000
    }
}
