/*
 * Reads SQL Server metadata for the external data pages and the connector: the tables of a
 * database with their row counts, the columns of one table as the reader's schema describes them,
 * a table name made safe for SQL text, and the external content types in the farm's BDC catalog
 * that this assembly's SqlServerConnector serves, with the settings their model carries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.BusinessData.SharedService;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class BdcDbHelper
    {
        /// <summary>
        /// Brackets each part of a one- or two-part name, e.g. dbo.Parcels gives [dbo].[Parcels];
        /// parts already in brackets are kept as they are.
        /// </summary>
        public static string getTableFullName(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                return tableName;
            }
            List<string> parts = new List<string>();
            int start = 0;
            bool inBrackets = false;
            for (int i = 0; i <= tableName.Length; i++)
            {
                if (i == tableName.Length || (tableName[i] == '.' && !inBrackets))
                {
                    parts.Add(quoteName(tableName.Substring(start, i - start)));
                    start = i + 1;
                }
                else if (tableName[i] == '[')
                {
                    inBrackets = true;
                }
                else if (tableName[i] == ']')
                {
                    inBrackets = false;
                }
            }
            return string.Join(".", parts.ToArray());
        }

        /// <summary>
        /// The user tables of the database, each with its schema-qualified name, its bracketed
        /// full name and its row count; their fields are read separately by getDbTableFields.
        /// </summary>
        public static BdcDbMetaData getDbTables(string connectionString)
        {
            BdcDbMetaData metaData = new BdcDbMetaData { BdcDbConnectionString = connectionString, BdcDbTables = new List<BDCDbTable>() };
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand(
                    "select s.name as SchemaName, t.name as TableName, sum(p.rows) as RowsCount from sys.tables t " +
                    "join sys.schemas s on t.schema_id = s.schema_id " +
                    "join sys.partitions p on p.object_id = t.object_id and p.index_id in (0, 1) " +
                    "group by s.name, t.name order by s.name, t.name", connection);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(0) + "." + reader.GetString(1);
                        metaData.BdcDbTables.Add(new BDCDbTable
                        {
                            BdcDbTableName = name,
                            BdcDbTableFullName = getTableFullName(name),
                            RowCount = Convert.ToInt32(reader["RowsCount"])
                        });
                    }
                }
            }
            return metaData;
        }

        /// <summary>
        /// The table's columns in order, typed by their CLR type names (System.Int32,
        /// Microsoft.SqlServer.Types.SqlGeometry, ...), with the key, unique, null, identity and
        /// read-only flags of the reader's schema. No row is read.
        /// </summary>
        public static List<BDCDbField> getDbTableFields(SqlConnection connection, string tableName)
        {
            List<BDCDbField> fields = new List<BDCDbField>();
            SqlCommand command = new SqlCommand(string.Format("select * from {0}", getTableFullName(tableName)), connection);
            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
            {
                DataTable schema = reader.GetSchemaTable();
                foreach (DataRow row in schema.Rows)
                {
                    if (row["IsHidden"] is bool && (bool)row["IsHidden"])
                    {
                        continue;
                    }
                    fields.Add(new BDCDbField
                    {
                        BdcDbFieldName = (string)row["ColumnName"],
                        BdcDbFieldType = ((Type)row["DataType"]).FullName,
                        IsKey = isTrue(row, "IsKey"),
                        IsUnique = isTrue(row, "IsUnique"),
                        AllowDBNull = isTrue(row, "AllowDBNull"),
                        IsAutoIncrement = isTrue(row, "IsAutoIncrement"),
                        IsReadOnly = isTrue(row, "IsReadOnly")
                    });
                }
            }
            return fields;
        }

        /// <summary>
        /// The external content types of the site's BDC catalog whose LOB system is served by
        /// SqlServerConnector, described by the properties of their ReadList method.
        /// </summary>
        public static List<BdcEntityMetadata> getExsitingEM4SPECT(SPSite site)
        {
            List<BdcEntityMetadata> result = new List<BdcEntityMetadata>();
            BdcService bdcService = SPFarm.Local.Services.GetValue<BdcService>(String.Empty);
            if (bdcService == null)
            {
                return result;
            }
            IMetadataCatalog catalog = bdcService.GetDatabaseBackedMetadataCatalog(SPServiceContext.GetContext(site));
            foreach (IEntity entity in catalog.GetEntities("*"))
            {
                INamedPropertyDictionary lobProperties = entity.GetLobSystem().GetProperties();
                string utilityType = lobProperties.Keys.Contains("SystemUtilityTypeName") ? lobProperties["SystemUtilityTypeName"] as string : null;
                if (utilityType == null || !utilityType.StartsWith(typeof(SqlServerConnector).FullName + ","))
                {
                    continue;
                }
                IMethod readList = entity.GetMethods().Select(m => m.Value).FirstOrDefault(m => m.Name == "ReadList");
                if (readList == null)
                {
                    continue;
                }
                INamedPropertyDictionary properties = readList.GetProperties();
                result.Add(new BdcEntityMetadata
                {
                    BdcEntityName = entity.Name,
                    BdcConnectionString = properties["ConnectionString"] as string,
                    TableName = properties["TableName"] as string,
                    IdFieldName = properties["IdColumnName"] as string,
                    GeometryFieldName = properties["ShapeColumnName"] as string,
                    FieldNames = properties["FieldNames"] as string,
                    FieldTypes = properties["FieldTypes"] as string,
                    NativeSpatialType = properties["NativeSpatialType"] as string,
                    IsPointData = Convert.ToBoolean(properties["IsPointData"])
                });
            }
            return result;
        }

        private static string quoteName(string part)
        {
            part = part.Trim();
            if (part.StartsWith("[") && part.EndsWith("]"))
            {
                return part;
            }
            return "[" + part.Replace("]", "]]") + "]";
        }

        private static bool isTrue(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] is bool && (bool)row[column];
        }
    }
}
