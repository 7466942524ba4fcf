// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the external items a Finder returned.
using System;
using System.Collections.Generic;

namespace Microsoft.BusinessData.Runtime
{
    public interface IEntityInstanceEnumerator : IEnumerator<IEntityInstance>, IDisposable
    {
        void Close();
    }
}
