// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a filter of a method instance.
namespace Microsoft.BusinessData.Runtime
{
    public interface IFilter
    {
        string Name { get; }
    }
}
