// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a connector's connection manager.
namespace Microsoft.BusinessData.Infrastructure
{
    public interface IConnectionManager
    {
    }
}
