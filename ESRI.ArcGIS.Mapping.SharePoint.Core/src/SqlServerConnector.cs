/*
 * Writes one edited external record back to a SQL Server table that has a spatial column. The
 * update reads the connection, table, column lists and spatial settings from the method instance
 * properties. It looks up the SRID used by other rows and builds one parameterized UPDATE that
 * sets the shape and every writable field for the row with the given identifier. The shape comes
 * from BCSShapeX and BCSShapeY for point data, or from the JSON in BCSShapeColumn otherwise, and
 * is converted to the table's SRID and spatial type before the command runs.
 */
using System;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.SharePoint.BusinessData.SharedService;
using System.Text.RegularExpressions;
using Microsoft.BusinessData.MetadataModel;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.Core;

using System.Data.SqlClient;
using System.Data;
using Microsoft.SqlServer.Types;
using Microsoft.BusinessData.Runtime;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public class SqlServerConnector : EM4SPConnectorBase
    {
        public override void executeUpdater(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
        {

            //initial arguments
            string connectionString = miProperties["ConnectionString"] as string;
            string tableName = BdcDbHelper.getTableFullName(miProperties["TableName"] as string);
            string shapeColumnName = miProperties["ShapeColumnName"] as string;
            string idColumnName = miProperties["IdColumnName"] as string;
            string spatialTypeName = miProperties["NativeSpatialType"] as string;
            string fieldNames = miProperties["FieldNames"] as string;
            string fieldTypes = miProperties["FieldTypes"] as string;
            bool isPointData = (bool)(miProperties["IsPointData"]);
            string geometryServiceUrl = miProperties["GeometryServiceUrl"] as string;

            String[] readOnlyFieldNamesArray = new String[0];

            if(miProperties.Keys.Contains("ReadOnlyFieldNames"))
            {
                String readOnlyFieldNames = miProperties["ReadOnlyFieldNames"] as String;
                readOnlyFieldNamesArray = getFieldNamesAsArray(readOnlyFieldNames);
            }
            String[] allowDBNullFieldNamesArray = new String[0];
            if (miProperties.Keys.Contains("AllowDBNullFieldNames"))
            {
                String allowDBNullFieldNames = miProperties["AllowDBNullFieldNames"] as String;
                allowDBNullFieldNamesArray = getFieldNamesAsArray(allowDBNullFieldNames);
            }

            // retrieve arguments
            string[] fieldNamesAsArray = getFieldNamesAsArray(fieldNames);
            string[] fieldTypesArray = fieldTypes.Split(',');
            // Types are matched to names by position, so with FieldNames '[[ID]][[Name]]' and
            // FieldTypes 'System.Int32,System.String' the identifier type is System.Int32.
            string idFieldType = fieldTypesArray[Array.IndexOf(fieldNamesAsArray, idColumnName)];
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                int geoSrid = 4326;
                DynamicType dynamicValues = args[0] as DynamicType;
                // An identifier whose type name contains String is passed as text; any other
                // identifier is passed as given.
                object idValue = idFieldType.Contains("String") ? (object)dynamicValues[idColumnName].ToString() : dynamicValues[idColumnName];

                //shape srid
                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.Connection = sqlConnection;
                // The SRID comes from the first row whose identifier differs from the edited one.
                // With no such row, or a value that cannot be cast to int, such as a NULL shape
                // giving DBNull, 4326 is kept.
                sqlCommand.CommandText = String.Format("select [{0}].STSrid as Srid from {1} where [{2}] <> @IdColumnValue", shapeColumnName, tableName, idColumnName);
                sqlCommand.Parameters.AddWithValue("@IdColumnValue", idValue);
                SqlDataReader reader = sqlCommand.ExecuteReader();
                if (reader.Read())
                {
                    if (reader["Srid"] != null)
                    {
                        try
                        {
                            geoSrid = (int)reader["Srid"];
                        }
                        catch { geoSrid = 4326; }
                    }
                }
                // The reader must be closed before the update runs, since a connection allows only
                // one open reader unless multiple active result sets are enabled.
                reader.Close();

                SqlCommand updateRowCommand = new SqlCommand();
                updateRowCommand.Connection = sqlConnection;
                // The shape is set first, each writable field then appends ', [name] = @param',
                // and the identifier condition comes last. For example: update T set [Shape]=
                // @Location, [Name] = @Name where [ID] = @IdColumnValue.
                updateRowCommand.CommandText = String.Format("update {0} set [{1}]= @Location", tableName, shapeColumnName);
                SqlParameter parameter = null;
                for (int i = 0; i < fieldNamesAsArray.Length; i++)
                {
                    // The identifier column and any listed read-only column are never written.
                    if (fieldNamesAsArray[i] == idColumnName)
                    {
                        continue;
                    }
                    if (readOnlyFieldNamesArray.Length > 0 && !string.IsNullOrEmpty(readOnlyFieldNamesArray.Cast<string>().Where(o => o.Equals(fieldNamesAsArray[i])).FirstOrDefault()))
                    {
                        continue;
                    }
                    // A null value becomes DBNull when no AllowDBNullFieldNames list is given, or
                    // when the field appears in that list.
                    if (dynamicValues[fieldNamesAsArray[i]] == null)
                    {
                        if (allowDBNullFieldNamesArray.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(allowDBNullFieldNamesArray.Cast<string>().Where(o => o.Equals(fieldNamesAsArray[i])).FirstOrDefault()))
                            {
                                parameter = new SqlParameter(GeoEnrichmentSharePointHelper.RemoveUnregularChars(fieldNamesAsArray[i]), DBNull.Value);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            parameter = new SqlParameter(GeoEnrichmentSharePointHelper.RemoveUnregularChars(fieldNamesAsArray[i]), DBNull.Value);
                        }
                    }
                    else
                    {
                        parameter = new SqlParameter(GeoEnrichmentSharePointHelper.RemoveUnregularChars(fieldNamesAsArray[i]), dynamicValues[fieldNamesAsArray[i]]);
                    }

                    updateRowCommand.Parameters.Add(parameter);
                    updateRowCommand.CommandText += String.Format(", [{0}] = @{1}", fieldNamesAsArray[i], GeoEnrichmentSharePointHelper.RemoveUnregularChars(fieldNamesAsArray[i]));
                }

                updateRowCommand.CommandText += String.Format(" where [{0}] = @IdColumnValue", idColumnName);
                updateRowCommand.Parameters.AddWithValue("@IdColumnValue", idValue);

                if (isPointData)
                {
                    if (spatialTypeName == "Microsoft.SqlServer.Types.SqlGeography")
                    {
                        // SqlGeography.Point takes latitude first, so BCSShapeY is the latitude
                        // and BCSShapeX the longitude. The point is built with SRID 4326 and then
                        // passed to the helper with the table's SRID and the geometry service URL.
                        parameter = new SqlParameter("Location", SpatialTypeHelper.SqlGeographyToSqlGeography(SqlGeography.Point((double)(dynamicValues["BCSShapeY"]), (double)(dynamicValues["BCSShapeX"]), 4326), geoSrid, geometryServiceUrl));
                        parameter.UdtTypeName = "geography";
                    }
                    else if (spatialTypeName == "Microsoft.SqlServer.Types.SqlGeometry")
                    {
                        parameter = new SqlParameter("Location", SpatialTypeHelper.SqlGeographyToSqlGeometry(SqlGeography.Point((double)(dynamicValues["BCSShapeY"]), (double)(dynamicValues["BCSShapeX"]), 4326), geoSrid, geometryServiceUrl));
                        parameter.UdtTypeName = "geometry";
                    }
                    updateRowCommand.Parameters.Add(parameter);

                }
                else
                {
                    // Non-point shapes arrive as JSON text in BCSShapeColumn and are deserialized
                    // to a geometry before being converted to the table's type.
                    Geometry shapeColumn = JavaScriptGeometrySerializer.Deserialize(dynamicValues["BCSShapeColumn"] as string);
                    if (spatialTypeName == "Microsoft.SqlServer.Types.SqlGeography")
                    {
                        parameter = new SqlParameter("@Location", SpatialTypeHelper.EsriGeometryToSqlGeography(shapeColumn, geoSrid, geometryServiceUrl));
                        parameter.UdtTypeName = "geography";
                    }
                    else if (spatialTypeName == "Microsoft.SqlServer.Types.SqlGeometry")
                    {
                        parameter = new SqlParameter("@Location", SpatialTypeHelper.EsriGeometryToSqlGeometry(shapeColumn, geoSrid, geometryServiceUrl));
                        parameter.UdtTypeName = "geometry";
                    }
                    updateRowCommand.Parameters.Add(parameter);
                }

                updateRowCommand.ExecuteNonQuery();
            }
        }
        public override void executeDeleter(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
        { 
        }

        /// <summary>
        /// ReadList: every row of the table, returned in the last argument as DynamicType[].
        /// </summary>
        public override void executeFinder(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
        {
            args[args.Length - 1] = readRows(miProperties, false, null).ToArray();
        }

        /// <summary>
        /// ReadItem: the row whose identifier is the first argument, returned in the last argument,
        /// or null when there is none.
        /// </summary>
        public override void executeSpecificFinder(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
        {
            args[args.Length - 1] = readRows(miProperties, true, args[0]).FirstOrDefault();
        }

        /// <summary>
        /// Reads the model's fields of each row plus its shape as WKB with its SRID. The shapes
        /// are projected to GCS through the geometry service in one request and stored as
        /// BCSShapeX/BCSShapeY for point data, otherwise as JSON in BCSShapeColumn.
        /// </summary>
        private List<DynamicType> readRows(INamedPropertyDictionary miProperties, bool byId, object idValue)
        {
            string connectionString = miProperties["ConnectionString"] as string;
            string tableName = BdcDbHelper.getTableFullName(miProperties["TableName"] as string);
            string shapeColumnName = miProperties["ShapeColumnName"] as string;
            string idColumnName = miProperties["IdColumnName"] as string;
            bool isPointData = (bool)(miProperties["IsPointData"]);
            string geometryServiceUrl = miProperties["GeometryServiceUrl"] as string;
            string[] fieldNames = getFieldNamesAsArray(miProperties["FieldNames"] as string).Where(o => o != shapeColumnName).ToArray();

            List<DynamicType> rows = new List<DynamicType>();
            List<Graphic> graphics = new List<Graphic>();
            List<int> nonNullGeometryIndex = new List<int>();
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandText = String.Format("select {0}[{1}].STAsBinary() as BCSShapeWkb, [{1}].STSrid as BCSShapeSrid from {2}",
                    string.Concat(fieldNames.Select(o => "[" + o.Replace("]", "]]") + "], ").ToArray()), shapeColumnName.Replace("]", "]]"), tableName);
                if (byId)
                {
                    sqlCommand.CommandText += String.Format(" where [{0}] = @IdColumnValue", idColumnName.Replace("]", "]]"));
                    sqlCommand.Parameters.AddWithValue("@IdColumnValue", idValue);
                }
                using (SqlDataReader reader = sqlCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DynamicType row = new DynamicType();
                        for (int i = 0; i < fieldNames.Length; i++)
                        {
                            row[fieldNames[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        int wkb = fieldNames.Length;
                        if (!reader.IsDBNull(wkb))
                        {
                            Geometry geometry = GeometryFromWKB.Parse((byte[])reader.GetValue(wkb));
                            geometry.SpatialReference = new SpatialReference(Convert.ToInt32(reader.GetValue(wkb + 1)));
                            graphics.Add(new Graphic() { Geometry = geometry });
                            nonNullGeometryIndex.Add(rows.Count);
                        }
                        rows.Add(row);
                    }
                }
            }

            if (graphics.Count > 0)
            {
                if (isPointData)
                {
                    SpatialTypeHelper.setShapeXYColumns(ref rows, graphics, nonNullGeometryIndex, geometryServiceUrl);
                }
                else
                {
                    SpatialTypeHelper.setShapeColumns(ref rows, graphics, nonNullGeometryIndex, geometryServiceUrl);
                }
            }
            return rows;
        }
        /// <summary>
        /// Collects the text inside each double-bracket pair, so '[[ID]],[[Owner Name]]' yields ID
        /// and Owner Name. The lazy match ends at the first ']]', and text outside the brackets is
        /// ignored.
        /// </summary>
        private String[] getFieldNamesAsArray(String fieldNames)
        {
            List<String> fnlist = new List<string>();
            MatchCollection matchs = Regex.Matches(fieldNames, @"\[\[.+?\]\]");

            foreach (Match item in matchs)
            {
                String itemString = item.ToString();
                fnlist.Add(itemString.Substring(2, itemString.Length - 4));
            }
            return fnlist.ToArray();
        }
    }
}
