// Stand-in for the SharePoint client context: Load and LoadQuery collect client objects, ExecuteQueryAsync reads them
// from the in-memory SharePoint stand-in (site opened at the context's URL) on a worker thread and then calls back,
// succeeded or failed, on that thread as the Silverlight client does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext
    {
        private readonly List<ClientObject> pendingLoads = new List<ClientObject>();
        private readonly List<Action> pendingUpdates = new List<Action>();
        private Web web;

        public ClientContext(string webFullUrl)
        {
            if (webFullUrl == null)
                throw new ArgumentNullException("webFullUrl");
            Url = webFullUrl;
        }

        public string Url { get; private set; }

        public Web Web
        {
            get
            {
                if (web == null)
                    web = new Web(this, () => ServerBridge.OpenWeb(Url));
                return web;
            }
        }

        /// <summary>
        /// Marks the object to be read by the next query. The stand-in reads all of an object's values, so the
        /// properties named only document what the caller reads.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null)
                throw new ArgumentNullException("clientObject");
            lock (pendingLoads)
                pendingLoads.Add(clientObject);
        }

        /// <summary>
        /// Marks the queried collection to be read by the next query; the result holds its items once the query ran.
        /// </summary>
        public IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject
        {
            var query = clientObjects as ClientQueryable<T>;
            if (query == null)
                throw new NotSupportedException("Only a query over a client collection can be loaded.");
            lock (pendingLoads)
                pendingLoads.Add(query.Collection);
            return query.Collection;
        }

        /// <summary>
        /// Queues a change (such as an external item's update) for the next query.
        /// </summary>
        internal void AddUpdate(Action update)
        {
            lock (pendingLoads)
                pendingUpdates.Add(update);
        }

        public void ExecuteQueryAsync(ClientRequestSucceededEventHandler succeededCallback, ClientRequestFailedEventHandler failedCallback)
        {
            ClientObject[] loads;
            Action[] updates;
            lock (pendingLoads)
            {
                loads = pendingLoads.ToArray();
                updates = pendingUpdates.ToArray();
                pendingLoads.Clear();
                pendingUpdates.Clear();
            }
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    lock (ServerBridge.SyncRoot)
                    {
                        foreach (Action update in updates)
                            update();
                        foreach (ClientObject clientObject in loads)
                            clientObject.Retrieve();
                    }
                }
                catch (Exception ex)
                {
                    if (failedCallback != null)
                        failedCallback(this, new ClientRequestFailedEventArgs(ex));
                    return;
                }
                if (succeededCallback != null)
                    succeededCallback(this, new ClientRequestSucceededEventArgs());
            });
        }
    }
}
