/*
 * Loads the connections offered to the mapping application, then lets the caller edit and
 * serialize them in memory. GetConnectionsAsync either deserializes the XML in
 * PersonalizedConnections or, when that is empty, reads a connections list on the root site. In
 * the second case onGetConnectionCompleted converts the rows and adds the current site when no row
 * covers it. The result is held in Connections: AddConnection and DeleteConnection change it only
 * in memory, and SerializeConnections turns it back into XML that PersonalizedConnections accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint.Client;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Resources;
using System.Linq.Expressions;
using System.Windows.Threading;
using System.IO;
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public class SharePointConnectionsProvider : ConnectionsProvider
    {
        private string SiteUrl { get; set; }
        private string RootSiteUrl { get; set; }
        /// <summary>
        /// Null until a load succeeds. Before then, AddConnection and DeleteConnection ignore their
        /// calls and SerializeConnections returns null.
        /// </summary>
        private List<Connection> Connections { get; set; }
        /// <summary>
        /// XML written by DataContractSerializer for List&lt;Connection&gt;. When it is non-empty,
        /// it replaces the list query entirely.
        /// </summary>
        public string PersonalizedConnections { get; set; }
        /// <summary>
        /// Optional. When set, list-query results and failures are posted through it; when null,
        /// they are raised on the callback's own thread.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Both URLs must be non-empty, or ArgumentNullException is thrown.
        /// </summary>
        public SharePointConnectionsProvider(string rootSiteUrl, string siteUrl)
        {
            if (string.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException(Strings.ExceptionSiteUrl);
            if (string.IsNullOrEmpty(rootSiteUrl))
                throw new ArgumentNullException(Strings.ExceptionRootSiteUrl);
            SiteUrl = siteUrl;
            RootSiteUrl = rootSiteUrl;
        }

        public override void GetConnectionsAsync(object userState)
        {
            if (string.IsNullOrEmpty(PersonalizedConnections))
            {
                // The connections list is read from the root site. SiteUrl is used only to decide
                // whether the current site must be added.
                ClientContext ctx = new ClientContext(RootSiteUrl);
                Web web = ctx.Web;
                ListCollection lists = web.Lists;
                List connectionsList = lists.GetByTitle("Esri Maps Connections");

                ListItemCollection connectionsListItems = connectionsList.GetItems(SharepointUtils.BuildCamlQuery(new string[] {
                    ListConstants.Title, ListConstants.ConnectionsList_ConnectionType, ListConstants.ConnectionsList_Url }, null, null, null));

                ctx.Load(connectionsListItems);

                ctx.ExecuteQueryAsync(
                    delegate(object o, ClientRequestSucceededEventArgs e)
                    {
                        if(Dispatcher != null)
                        {
                            Dispatcher.BeginInvoke(delegate()
                            {
                                onGetConnectionCompleted(userState, connectionsListItems);
                            });
                        }
                        else
                        {
                            onGetConnectionCompleted(userState, connectionsListItems);
                        }
                    },
                    delegate(object o, ClientRequestFailedEventArgs e)
                    {
                        if (Dispatcher != null)
                        {
                            Dispatcher.BeginInvoke(delegate()
                            {
                                OnGetConnectionsFailed(new ExceptionEventArgs(e.Exception, userState));
                            });
                        }
                        else
                        {
                            OnGetConnectionsFailed(new ExceptionEventArgs(e.Exception, userState));
                        }
                    });
            }
            else
            {
                //Use the personalized connections instead of the list.
                try
                {
                    // The string is encoded as UTF-8 for the serializer, the same encoding
                    // SerializeConnections uses when it decodes.
                    using (MemoryStream xmlStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(PersonalizedConnections)))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(List<Connection>));
                        Connections = serializer.ReadObject(xmlStream) as List<Connection>;
                    }
                }
                catch (Exception ex)
                {
                    // Malformed XML raises the failure event synchronously, and Connections keeps
                    // its previous value.
                    OnGetConnectionsFailed(new ExceptionEventArgs(ex, userState));
                    return;
                }
                OnGetConnectionsCompleted(new GetConnectionsCompletedEventArgs() { Connections = this.Connections, UserState = userState });
            }
        }

        #region Private Methods

        /// <summary>
        /// Replaces Connections with a fresh list each time, so connections added at runtime before
        /// this load are discarded.
        /// </summary>
        private void onGetConnectionCompleted(object userState, ListItemCollection connectionsListItems)
        {
            Connections = new List<Connection>();

            foreach (ListItem connectionsListItem in connectionsListItems)
            {
                Connection connection = new Connection();
                object value;

                if (connectionsListItem.FieldValues.TryGetValue(ListConstants.Title, out value))
                {
                    connection.Name = value as string;
                }
                else if (connectionsListItem.FieldValues.TryGetValue(ListConstants.Name, out value))
                {
                    connection.Name = value as string;
                }

                if (connectionsListItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.ConnectionsList_Url), out value))
                {
                    FieldUrlValue v = value as FieldUrlValue;
                    if (v != null)
                    {
                        connection.Url = v.Url;
                    }
                }
                if (connectionsListItem.FieldValues.TryGetValue(SharepointUtils.NormalizeFieldName(ListConstants.ConnectionsList_ConnectionType), out value))
                {
                    string connectionType = value as string;
                    //Remove spaces since we don't use spaces in enum names.
                    if (connectionType != null)
                        connectionType = connectionType.Replace(" ", "");
                    // Names are compared with the enum names ignoring case, after spaces are
                    // removed. For example, "share point" becomes "sharepoint" and resolves to
                    // SharePoint. When nothing matches, ConnectionType stays at its default.
                    connectionType = Enum.GetNames(typeof(ConnectionType)).FirstOrDefault(n => string.Equals(n, connectionType, StringComparison.OrdinalIgnoreCase));
                    if (connectionType != null && Enum.IsDefined(typeof(ConnectionType), connectionType))
                    {
                        connection.ConnectionType = (ConnectionType)Enum.Parse(typeof(ConnectionType), connectionType, false);
                    }
                }
                // A row is kept even when its name, URL or type could not be read.
                Connections.Add(connection);
            }

            //Add the current site as a connection unless a SharePoint connection already covers it.
            if (Connections.FirstOrDefault(new Func<Connection, bool>((Connection c) => { return c.ConnectionType == ConnectionType.SharePoint && c.Url != null && SiteUrl.StartsWith(c.Url, StringComparison.OrdinalIgnoreCase); })) == null)
            {
                // The covering test is a case-insensitive prefix match of SiteUrl against each
                // SharePoint connection's Url, so a connection to a parent site counts. If no
                // connection covers it, the current site is inserted first.
                Connections.Insert(0,
                new Connection()
                {
                    ConnectionType = ConnectionType.SharePoint,
                    Name = string.Format("{0} (SharePoint)", SiteUrl),
                    Url = SiteUrl
                });
            }
            OnGetConnectionsCompleted(new GetConnectionsCompletedEventArgs() { Connections = this.Connections, UserState = userState });
        }
        #endregion

        public override void AddConnection(Connection newConnection)
        {
            if (newConnection == null)
                return;
            //Connections modified at runtime are not saved in the lists.
            if (Connections != null)
                Connections.Add(newConnection);
        }

        /// <summary>
        /// List.Remove finds the item through Connection's equality. If nothing matches, the list
        /// is left unchanged.
        /// </summary>
        public override void DeleteConnection(Connection oldConnection)
        {
            if (oldConnection == null)
                return;
            //Connections modified at runtime are not saved in the lists.
            if (Connections != null)
                Connections.Remove(oldConnection);
        }

        /// <summary>
        /// Returns null before any load. Assigning the output to PersonalizedConnections restores
        /// this list, including runtime changes, on a later GetConnectionsAsync.
        /// </summary>
        public string SerializeConnections()
        {
            if (Connections == null)
                return null;

            string serializedConnections = null;

            using (MemoryStream xmlStream = new MemoryStream())
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(List<Connection>));
                serializer.WriteObject(xmlStream, Connections);
                // GetBuffer returns the whole backing array, which can be longer than the data
                // written, so only Length bytes are decoded.
                byte[] buffer = xmlStream.GetBuffer();
                serializedConnections = System.Text.Encoding.UTF8.GetString(buffer, 0, (int)xmlStream.Length);
            }
            return serializedConnections;
        }
    }
}
