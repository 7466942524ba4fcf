// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the filters of a method instance.
using System.Collections.Generic;

namespace Microsoft.BusinessData.Runtime
{
    public interface IFilterCollection : IList<IFilter>
    {
    }
}
