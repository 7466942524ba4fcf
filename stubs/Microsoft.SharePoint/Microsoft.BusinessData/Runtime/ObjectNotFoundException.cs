// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): thrown when a SpecificFinder finds no item.
using System;

namespace Microsoft.BusinessData.Runtime
{
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException(string message) : base(message)
        {
        }
    }
}
