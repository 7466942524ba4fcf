// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a connector's type reflector.
namespace Microsoft.BusinessData.Infrastructure
{
    public interface ITypeReflector
    {
    }
}
