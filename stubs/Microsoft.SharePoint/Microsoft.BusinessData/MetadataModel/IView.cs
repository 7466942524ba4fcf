// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the fields a method instance returns.
using Microsoft.BusinessData.Runtime;

namespace Microsoft.BusinessData.MetadataModel
{
    public interface IView
    {
        string Name { get; }

        IFieldCollection Fields { get; }
    }
}
