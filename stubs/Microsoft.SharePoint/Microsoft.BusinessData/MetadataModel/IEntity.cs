// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): an external content type, with the runtime calls that go to its LOB system's connector.
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.BusinessData.Runtime;

namespace Microsoft.BusinessData.MetadataModel
{
    public interface IEntity
    {
        string Name { get; }

        string Namespace { get; }

        INamedPropertyDictionary GetProperties();

        ILobSystem GetLobSystem();

        INamedMethodDictionary GetMethods();

        IMethodInstance GetMethodInstance(string methodInstanceName, MethodInstanceType methodInstanceType);

        IView GetFinderView(string methodInstanceName);

        IEntityInstanceEnumerator FindFiltered(IFilterCollection filters, ILobSystemInstance lobSystemInstance);

        IEntityInstanceEnumerator FindFiltered(IFilterCollection filters, string finderMethodInstanceName, ILobSystemInstance lobSystemInstance);

        IEntityInstance FindSpecific(Identity identity, ILobSystemInstance lobSystemInstance);

        IEntityInstance FindSpecific(Identity identity, string specificFinderMethodInstanceName, ILobSystemInstance lobSystemInstance);
    }
}
