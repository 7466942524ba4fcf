// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a method instance (Finder, SpecificFinder, Updater, ...).
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.BusinessData.Runtime;

namespace Microsoft.BusinessData.MetadataModel
{
    public interface IMethodInstance
    {
        string Name { get; }

        MethodInstanceType MethodInstanceType { get; }

        IMethod GetMethod();

        INamedPropertyDictionary GetProperties();

        IFilterCollection GetFilters();
    }
}
