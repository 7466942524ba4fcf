// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the catalog of external content types.
using System.Collections.Generic;

namespace Microsoft.BusinessData.MetadataModel
{
    public interface IMetadataCatalog
    {
        IEntity GetEntity(string @namespace, string name);

        ICollection<IEntity> GetEntities(string wildcardedName);
    }
}
