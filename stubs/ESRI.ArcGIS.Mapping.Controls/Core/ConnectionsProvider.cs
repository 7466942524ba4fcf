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

        private List<Connection> connections;

        public event System.EventHandler<GetConnectionsCompletedEventArgs> GetConnectionsCompleted;

        public event System.EventHandler<ExceptionEventArgs> GetConnectionsFailed;

        /// <summary>
        /// Gives the connections of this provider (at first the default ones, then as added and deleted) through
        /// GetConnectionsCompleted.
        /// </summary>
        public virtual void GetConnectionsAsync(object userState)
        {
            try
            {
                if (connections == null)
                    connections = GetConnections();
            }
            catch (System.Exception ex)
            {
                OnGetConnectionsFailed(new ExceptionEventArgs(ex, userState));
                return;
            }
            OnGetConnectionsCompleted(new GetConnectionsCompletedEventArgs { Connections = new List<Connection>(connections), UserState = userState });
        }

        public virtual void AddConnection(Connection connection)
        {
            if (connections == null)
                connections = GetConnections();
            connections.Add(connection);
        }

        public virtual void DeleteConnection(Connection connection)
        {
            if (connections == null)
                connections = GetConnections();
            connections.Remove(connection);
        }

        protected virtual void OnGetConnectionsCompleted(GetConnectionsCompletedEventArgs args)
        {
            var handler = GetConnectionsCompleted;
            if (handler != null)
                handler(this, args);
        }

        protected virtual void OnGetConnectionsFailed(ExceptionEventArgs args)
        {
            var handler = GetConnectionsFailed;
            if (handler != null)
                handler(this, args);
        }
    }
}
