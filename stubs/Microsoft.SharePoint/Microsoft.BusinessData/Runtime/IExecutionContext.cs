// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the context of a connector call.
namespace Microsoft.BusinessData.Runtime
{
    public interface IExecutionContext
    {
    }
}
