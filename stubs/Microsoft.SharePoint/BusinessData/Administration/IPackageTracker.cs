// Stand-in for Business Connectivity Services: receives progress of a model import.
namespace Microsoft.SharePoint.BusinessData.Administration
{
    public interface IPackageTracker
    {
    }
}
