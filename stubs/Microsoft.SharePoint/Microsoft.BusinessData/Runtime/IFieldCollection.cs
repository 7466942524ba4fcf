// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the fields of a view.
using System.Collections.Generic;
using Microsoft.BusinessData.MetadataModel;

namespace Microsoft.BusinessData.Runtime
{
    public interface IFieldCollection : IEnumerable<IField>
    {
        int Count { get; }

        IField this[int index] { get; }
    }
}
