// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a method of an external content type.
using Microsoft.BusinessData.MetadataModel.Collections;

namespace Microsoft.BusinessData.MetadataModel
{
    public interface IMethod
    {
        string Name { get; }

        INamedPropertyDictionary GetProperties();

        INamedMethodInstanceDictionary GetMethodInstances();
    }
}
