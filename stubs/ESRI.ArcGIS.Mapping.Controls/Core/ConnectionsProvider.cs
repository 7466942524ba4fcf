// Stand-in for the mapping framework: gives the server connections; on the server, the defaults embedded in the framework.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;

    public class ConnectionsProvider
    {
        public virtual List<Connection> GetConnections()
        {
            return JsonSerializer.Deserialize<List<Connection>>(EmbeddedFile.Read("Connections.json"));
        }
    }
}
