// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the items a Finder returned, each a record (DynamicType) from the connector.
using System.Collections;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.BusinessData.MetadataModel;

namespace Microsoft.SharePoint.BusinessData.Runtime
{
    internal sealed class BdcEntityInstanceEnumerator : IEntityInstanceEnumerator
    {
        private readonly BdcEntity entity;
        private readonly ILobSystemInstance lobSystemInstance;
        private readonly IEnumerator rows;

        internal BdcEntityInstanceEnumerator(BdcEntity entity, ILobSystemInstance lobSystemInstance, IEnumerator rows)
        {
            this.entity = entity;
            this.lobSystemInstance = lobSystemInstance;
            this.rows = rows;
        }

        public IEntityInstance Current { get; private set; }

        object IEnumerator.Current { get { return Current; } }

        public bool MoveNext()
        {
            if (!rows.MoveNext())
            {
                Current = null;
                return false;
            }
            Current = new BdcEntityInstance(entity, lobSystemInstance, (DynamicType)rows.Current);
            return true;
        }

        public void Reset()
        {
            rows.Reset();
            Current = null;
        }

        /// <summary>
        /// Close and Dispose do nothing in this stub, whereas the real enumerator releases the
        /// resources the connector holds for the results.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
