// Stand-in for SharePoint's web part manager of a stored page: the connections saved for a page of a web,
// kept per page url for the life of the process.
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI.WebControls.WebParts;

    public class SPLimitedWebPartManager : IDisposable
    {
        private static readonly Dictionary<string, SPWebPartConnectionCollection> connectionsByPage = new Dictionary<string, SPWebPartConnectionCollection>(StringComparer.OrdinalIgnoreCase);

        public SPLimitedWebPartManager(SPWeb web, string pageUrl, PersonalizationScope scope)
        {
            Scope = scope;
            string key = web.Url.TrimEnd('/') + "/" + (pageUrl ?? string.Empty).TrimStart('/');
            lock (connectionsByPage)
            {
                SPWebPartConnectionCollection connections;
                if (!connectionsByPage.TryGetValue(key, out connections))
                {
                    connections = new SPWebPartConnectionCollection();
                    connectionsByPage.Add(key, connections);
                }
                SPWebPartConnections = connections;
            }
        }

        public PersonalizationScope Scope { get; private set; }

        public SPWebPartConnectionCollection SPWebPartConnections { get; private set; }

        public void Dispose()
        {
        }
    }
}
