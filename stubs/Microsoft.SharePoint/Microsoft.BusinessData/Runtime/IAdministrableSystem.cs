// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a connector's administrable properties.
using System.Collections.Generic;

namespace Microsoft.BusinessData.Runtime
{
    public interface IAdministrableSystem
    {
        IList<AdministrableProperty> AdministrableLobSystemProperties { get; }

        IList<AdministrableProperty> AdministrableLobSystemInstanceProperties { get; }
    }
}
