// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): state shared by the items of one call.
namespace Microsoft.BusinessData.Runtime
{
    public interface ISharedEntityState
    {
    }
}
