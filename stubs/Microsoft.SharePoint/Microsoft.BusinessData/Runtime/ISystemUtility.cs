// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a .NET connector: the class a LOB system's SystemUtilityTypeName names; the catalog calls ExecuteStatic with
// one argument per method parameter and reads the result from the return parameter's slot.
using System.Collections;
using Microsoft.BusinessData.Infrastructure;
using Microsoft.BusinessData.MetadataModel;

namespace Microsoft.BusinessData.Runtime
{
    public interface ISystemUtility
    {
        void ExecuteStatic(IMethodInstance methodInstance, ILobSystemInstance lobSystemInstance, object[] methodSignatureArgs, IExecutionContext context);

        IEnumerator CreateEntityInstanceDataEnumerator(object rawAdapterEntityInstanceStream, ISharedEntityState sharedEntityState);

        ITypeReflector DefaultTypeReflector { get; }

        IConnectionManager DefaultConnectionManager { get; }
    }
}
