/*
 * Reads and creates the hidden Esri Maps Connections list, which stores named server connections
 * with a URL and a type. GetAllConnections turns each item into a Connection. It accepts lists
 * that use either the Title column or a separate name column, and lists that lack the URL or type
 * column. AddConnectionsList builds the columns and view and adds the given connections only when
 * the list is missing, and it hides the list in every case. Both methods convert between
 * ConnectionType and the same three display strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ESRI.ArcGIS.Mapping.Core;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class ConnectionsListHelper
    {
        /// <summary>
        /// The list must already exist, as AddConnectionsList creates it. Returns one Connection
        /// per item in list order, and an empty list yields an empty result.
        /// </summary>
        public static List<Connection> GetAllConnections(SPWeb web)
        {
            SPList connectionsList = web.Lists["Esri Maps Connections"];

            List<Connection> listConnections = new List<Connection>();

            SPListItemCollection collection = connectionsList.Items;

            foreach (SPListItem item in collection)
            {
                Connection connection = new Connection();
                // Title is preferred over the separate name column. Name stays null when neither
                // column exists.
                if (connectionsList.Fields.ContainsField(ListConstants.Title))
                {
                    connection.Name = item[ListConstants.Title] as string;
                }
                else if (connectionsList.Fields.ContainsField(ListConstants.ConnectionsList_Name))
                {
                    connection.Name = item[ListConstants.ConnectionsList_Name] as string;
                }
                if (connectionsList.Fields.ContainsField(ListConstants.ConnectionsList_Url))
                {
                    // The stored field text can hold a description after the URL; SPFieldUrlValue
                    // keeps only the URL part.
                    SPFieldUrlValue urlvalue = new SPFieldUrlValue(item[ListConstants.ConnectionsList_Url] as string);
                    if (urlvalue != null)
                    {
                        connection.Url = urlvalue.Url;
                    }
                }

                // Lists without a type column default to ArcGIS Server. If the column exists but
                // is empty or holds an unknown string, the switch falls to default and the type
                // stays Undefined.
                string connectionType = "ArcGIS Server";
                if (connectionsList.Fields.ContainsField(ListConstants.ConnectionsList_ConnectionType))
                    connectionType = item[ListConstants.ConnectionsList_ConnectionType] as string;

                ConnectionType type = ConnectionType.Undefined;
                switch (connectionType)
                {
                    case "ArcGIS Server":
                        type = ConnectionType.ArcGisServer;
                        break;
                    case "SharePoint":
                        type = ConnectionType.Sharepoint;
                        break;
                    case "Spatial Data Service":
                        type = ConnectionType.SpatialDataService;
                        break;
                    default:
                        break;
                }

                connection.ConnectionType = type;

                listConnections.Add(connection);
            }
            return listConnections;
        }

        public static void AddConnectionsList(SPWeb web, List<Connection> connections)
        {
            // The schema is built and items are added only when the list is new. For an existing
            // list, its items are kept and the connections argument is ignored.
            if (!web.ListExists("Esri Maps Connections"))
            {
                Guid docLibraryId = web.Lists.Add("Esri Maps Connections", Core.Resources.Strings.ConnectionsListDescription, SPListTemplateType.GenericList);
                SPList connectionsList = web.Lists[docLibraryId];
                // Title is added only when neither Title nor LinkTitle exists. Otherwise the
                // separate name column is added if it is missing. Either way the added column is
                // required text.
                if (!connectionsList.Fields.ContainsField(ListConstants.Title) && !connectionsList.Fields.ContainsField(ListConstants.LinkTitle))
                {
                    connectionsList.Fields.Add(ListConstants.Title, SPFieldType.Text, true);
                }
                else if (!connectionsList.Fields.ContainsField(ListConstants.ConnectionsList_Name))
                    connectionsList.Fields.Add(ListConstants.ConnectionsList_Name, SPFieldType.Text, true);

                connectionsList.Fields.Add(ListConstants.ConnectionsList_Url, SPFieldType.URL, true);

                StringCollection connectionTypes = new StringCollection();
                connectionTypes.AddRange(new string[] { "SharePoint", "ArcGIS Server", "Spatial Data Service" });
                // The choice values are the same strings that GetAllConnections maps back to
                // ConnectionType.
                connectionsList.Fields.Add(ListConstants.ConnectionsList_ConnectionType, SPFieldType.Choice, false, true, connectionTypes);

                SPView defaultview = connectionsList.DefaultView;
                if (!defaultview.ViewFields.Exists(ListConstants.Title) && !defaultview.ViewFields.Exists(ListConstants.LinkTitle))
                    defaultview.ViewFields.Add(ListConstants.Title);
                defaultview.ViewFields.Add(ListConstants.ConnectionsList_Url);
                defaultview.ViewFields.Add(ListConstants.ConnectionsList_ConnectionType);
                defaultview.Update();

                if (connections != null)
                {
                    SPListItemCollection items = connectionsList.Items;
                    foreach (Connection c in connections)
                    {
                        SPListItem item = items.Add();

                        if (connectionsList.Fields.ContainsField(ListConstants.Title))
                            item[ListConstants.Title] = c.Name;
                        if (connectionsList.Fields.ContainsField(ListConstants.ConnectionsList_Name))
                            item[ListConstants.ConnectionsList_Name] = c.Name;

                        if (connectionsList.Fields.ContainsField(ListConstants.ConnectionsList_ConnectionType))
                        {
                            // Any type other than ArcGisServer or SpatialDataService, including
                            // Undefined, is stored as SharePoint. So an Undefined connection reads
                            // back as Sharepoint.
                            string connectionType = "SharePoint";

                            if (c.ConnectionType == ConnectionType.ArcGisServer)
                                connectionType = "ArcGIS Server";
                            else if (c.ConnectionType == ConnectionType.SpatialDataService)
                                connectionType = "Spatial Data Service";

                            item[ListConstants.ConnectionsList_ConnectionType] = connectionType;
                        }

                        if (connectionsList.Fields.ContainsField(ListConstants.ConnectionsList_Url))
                        {
                            // Only absolute, well-formed URLs are written. For any other value,
                            // the item's URL column is left unset.
                            if (Uri.IsWellFormedUriString(c.Url, UriKind.Absolute))
                                item[ListConstants.ConnectionsList_Url] = c.Url;
                        }
                        item.Update();
                    }
                }
                connectionsList.Update();
            }

            // Runs for new and existing lists alike, so a list that was visible before becomes
            // hidden.
            SPList oldList = web.Lists["Esri Maps Connections"];
            if (!oldList.Hidden)
            {
                oldList.Hidden = true;
                oldList.Update();
            }
        }
    }
}
