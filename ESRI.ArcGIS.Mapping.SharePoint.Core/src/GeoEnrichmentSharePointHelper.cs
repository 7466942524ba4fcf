/*
 * Enriches SharePoint list items with demographic attributes from a geo-enrichment service and can
 * copy the same values into a SQL Server table. EnrichDataWithGeometry reads a JSON parameter
 * contract from the list's root folder and passes it to GeoEnrich, which calls the service. It
 * then writes the returned attributes to the database row first and to the list item second.
 * EnrichDataWithLookupAttributes takes attributes the caller already has and writes them to the
 * list item first and the row second. The static Result, sourceCountry and
 * GeoEnrichmentHelper.LocationServer are shared by all callers and overwritten on each run.
 * AddColumnsToDatabaseTable creates columns named by the dictionary keys, while UpdateRowInDb
 * writes to columns named by the dictionary values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Data;

using Microsoft.SharePoint;

using System.Data.SqlClient;
using System.Data.Common;

using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

using ESRI.ArcGIS.Mapping.SharePoint.Core;

using ESRI.ArcGIS.Mapping.Core.GeoEnrich;
using System.Collections;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using Feature = ESRI.ArcGIS.Mapping.Core.GeoEnrich.Feature;
using ESRI.ArcGIS.Client.Geometry;
using System.Data.SqlClient;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class GeoEnrichmentSharePointHelper
    {
        /// <summary>
        /// Holds the last service response from GeoEnrich, including a failed one, because it is
        /// assigned before the error check.
        /// </summary>
        public static GeoEnrichmentResult Result;
        /// <summary>
        /// Holds "-" until the first GeoEnrich call; every call then replaces it with the
        /// contract's value or the looked-up country, which can be null.
        /// </summary>
        static string sourceCountry = "-";

        /// <summary>
        /// Runs a small enrichment with only the "GlobalIntersect" pack and reads the
        /// "sourceCountry" attribute of the first returned feature. A service error, missing
        /// features, an empty array, a missing key or any exception all produce null. It also
        /// replaces the shared GeoEnrichmentHelper.LocationServer.
        /// </summary>
        static private string getSourceCountry(Geometry geometry, string GeoEnrichServerUrl, string token)
        {
            GeoEnrichmentParameters geoEnrichmentParameters = new GeoEnrichmentParameters();
            geoEnrichmentParameters.EnrichmentPacks.Add("GlobalIntersect");
            // A ring study area with radius 1 in "esriMiles" units.
            BufferedStudyArea studyArea = new BufferedStudyArea(1, BufferType.Ring, "esriMiles");
            geoEnrichmentParameters.StudyAreaOptions = studyArea;
           
            // Only the centre of the geometry's extent is sent, so a line or polygon is reduced to
            // one point for the country lookup.
            Feature[] features = new Feature[1] {
            new Feature(){Geometry=geometry.Extent.GetCenter(),
                Attributes=new Dictionary<string,object>()}
                };
            geoEnrichmentParameters.Features = features;
            // Input uses the passed geometry's spatial reference, falling back to WKID 4326 when it
            // has none; output uses WKID 4326.
            geoEnrichmentParameters.InSR = geometry.SpatialReference ?? new SpatialReference(4326);
            geoEnrichmentParameters.OutSR = new SpatialReference(4326);

            GeoEnrichmentHelper.LocationServer = new LocationServer(GeoEnrichServerUrl, 50, 4);

            try
            {
                GeoEnrichmentResult result = GeoEnrichmentHelper.GeoEnrich(geoEnrichmentParameters, token);

                // An empty Features array fails on the [0] index; the catch below turns that into
                // null as well.
                if (result.Error != null || result.Features == null || result.Features[0]==null )
                {
                    return null;
                }
                else
                {
                    // The cast with "as" yields null when the attribute is not a string.
                    return result.Features[0].Attributes["sourceCountry"] as string;
                }

            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Builds request parameters from the contract, resolves the source country, calls the
        /// service once and stores the response in Result. On a service error it throws. Otherwise
        /// it returns the parameter object, whose Features is the same array the caller passed in;
        /// EnrichDataWithGeometry reads the enriched attributes from that array.
        /// </summary>
        static public GeoEnrichmentParameters GeoEnrich(GeoEnrichmentParameterDataContract dataEnrichmentParameter, Feature[] features, string token)
        {

            GeoEnrichmentParameters geoEnrichmentParameters = new GeoEnrichmentParameters();
            foreach (string dataPack in dataEnrichmentParameter.DataPacks)
            {
                geoEnrichmentParameters.EnrichmentPacks.Add(dataPack);
            }

            // A unit containing "DriveTime" selects a drive-time buffer; anything else, such as
            // "esriMiles", gives a ring. The unit string itself is passed through unchanged, and a
            // null Unit throws here.
            BufferedStudyArea studyArea = new BufferedStudyArea(dataEnrichmentParameter.Radii, dataEnrichmentParameter.Unit.Contains("DriveTime") ? BufferType.DriveTime : BufferType.Ring, dataEnrichmentParameter.Unit);
            geoEnrichmentParameters.StudyAreaOptions = studyArea;
            geoEnrichmentParameters.Features = features;
            // The input spatial reference comes from the first feature only, so all features must
            // share it; an empty array throws here.
            geoEnrichmentParameters.InSR = features[0].Geometry.SpatialReference;
           geoEnrichmentParameters.OutSR = SPConstants.GCSSpatialReference;
            // Setting the shared field here means a null in the contract triggers a fresh lookup
            // on every call rather than reusing an earlier country.
            sourceCountry = dataEnrichmentParameter.SourceCountry;
            
            //Try to get source country if it is not provided. 
            if (sourceCountry == null)
            {
                sourceCountry = getSourceCountry(features[0].Geometry, dataEnrichmentParameter.GeoEnrichServerUrl, token);
            }

            Dictionary<string, string> enrichParameters = new Dictionary<string, string>();
            enrichParameters.Add("sourceCountry", sourceCountry);
            // UseData becomes a JSON object with the single key "sourceCountry".
            geoEnrichmentParameters.UseData = JsonSerializer.Serialize<Dictionary<string, string>>(enrichParameters);

            foreach (PackVariable variable in dataEnrichmentParameter.Variables)
            {
                geoEnrichmentParameters.EnrichmentAttributes.Add(new EnrichmentAttribute(variable.Id, null, null));
            }

            // Assigned before the error check, so the shared Result also keeps failed responses.
            Result = GeoEnrichmentHelper.GeoEnrich(geoEnrichmentParameters, token);
            if (Result.Error != null)
            {
                // The service's error text goes to the SharePoint diagnostics log and is then
                // thrown as a plain Exception with the same message.
                SPDiagnosticsService.Local.WriteTrace(0,new SPDiagnosticsCategory("Esri",TraceSeverity.Unexpected,EventSeverity.Error), TraceSeverity.Unexpected, Result.Error);
                throw new Exception(Result.Error);
            }
            else
            {
                return geoEnrichmentParameters;
            }                       
   
        }

        /// <summary>
        /// Opens its own connection and reads the table's existing columns once. For each key that
        /// FilerFields accepts and that is not already a column, it runs one ALTER TABLE adding a
        /// nullable column. For example, key "Pop" with value "esriFieldTypeInteger" gives "alter
        /// table T add [Pop] int NULL". The existing-name check is an exact, case-sensitive string
        /// comparison.
        /// </summary>
        public static void AddColumnsToDatabaseTable(string connectionString, string tableName, Dictionary<string, string> enrichedColumns)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    List<BDCDbField> bdcDbFields = BdcDbHelper.getDbTableFields(conn, tableName);
                    foreach (var variable in enrichedColumns)
                    {
                        string columnName = variable.Key;
                        if (FilerFields(columnName) && bdcDbFields.FirstOrDefault(item => item.BdcDbFieldName == columnName) == null)
                        {
                            string columnDataType = string.Empty;
                            // Integer maps to int, Date to date and String to nvarchar(100);
                            // Double and any unrecognised type both map to float.
                            switch (variable.Value)
                            {
                                case "esriFieldTypeString":
                                    columnDataType = "nvarchar(100)";
                                    break;
                                case "esriFieldTypeDouble":
                                    columnDataType = "float";
                                    break;
                                case "esriFieldTypeInteger":
                                    columnDataType = "int";
                                    break;
                                case "esriFieldTypeDate":
                                    columnDataType = "date";
                                    break;
                                default:
                                    columnDataType = "float";
                                    break;
                            }

                            // Doubling "]" keeps a name such as "a]b" inside one bracketed
                            // identifier, as [a]]b]. The table name is inserted as given, so it
                            // must already be a valid table reference.
                            DbCommand command = new SqlCommand(string.Format("alter table {0} add [{1}] {2} NULL", tableName, columnName.Replace("]", "]]"), columnDataType));
                            using (command)
                            {
                                command.Connection = conn;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Builds one UPDATE statement that sets each column named by a dictionary value from the
        /// attribute found under its key, then matches the row by idColumnName = key. With an empty
        /// dictionary, no connection is opened and nothing runs.
        /// </summary>
        public static void UpdateRowInDb(string connectionstring, string tableName, IDictionary<string, object> attributes, string idColumnName, string key, Dictionary<string,string> enrichedColumns)
        {

            if (enrichedColumns.Count > 0)
            {
                using (SqlConnection conn = new SqlConnection(connectionstring))
                {
                    try
                    {
                        conn.Open();

                        SqlCommand command = null;
                        SqlParameter sqlParameter = null;
                        command = new SqlCommand();
                        command.Connection = conn;
                        command.CommandText = string.Format("update {0} set ", tableName);

                        string columnName;

                        foreach (var item in enrichedColumns)
                        {
                            // Null attributes are left out of the SET list, so the existing
                            // database value stays unchanged.
                            if (attributes[item.Key] != null)
                            {
                                columnName = item.Value;
                                // The parameter name comes from RemoveUnregularChars, so it
                                // contains only letters, digits and underscores whatever the alias
                                // contains. The same call in the text below produces the matching
                                // @ reference.
                                sqlParameter = new SqlParameter(RemoveUnregularChars(columnName), attributes[item.Key] == null ? DBNull.Value : attributes[item.Key]);
                                command.Parameters.Add(sqlParameter);
                                // For the alias "Total Pop", this appends " [Total Pop] =
                                // @Hash_n," where n is the absolute hash of the alias.
                                command.CommandText = command.CommandText + string.Format(" [{0}] = @{1},", columnName.Replace("]", "]]"), RemoveUnregularChars(columnName));
                            }
                        }

                        // With every value null there is nothing to set.
                        if (command.Parameters.Count == 0)
                        {
                            return;
                        }
                        // Drops the trailing comma left by the last appended assignment.
                        command.CommandText = command.CommandText.Substring(0, command.CommandText.Length - 1);
                        command.CommandText = command.CommandText + string.Format(" where [{0}]=@EnrichKey", idColumnName == null ? null : idColumnName.Replace("]", "]]"));
                        // A null key is sent as an empty string, so only rows whose identity value
                        // is empty would match.
                        command.Parameters.Add(new SqlParameter("@EnrichKey", (object)key ?? string.Empty));

                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            

        }

        /// <summary>
        /// Removes nothing: it replaces the whole input with "Hash_" plus the absolute value of its
        /// string hash code. Calling it twice on the same string in one process gives the same
        /// name.
        /// </summary>
        public static string RemoveUnregularChars(string inputstring)
        {
            return string.Format("Hash_{0}", Math.Abs(inputstring.GetHashCode()).ToString());
        }

        /// <summary>
        /// Copies each non-null attribute under a dictionary key into the list field named by the
        /// matching value, skipping values whose field is missing from the list. It saves the item
        /// once at the end. Exceptions from Update escape outside the try.
        /// </summary>
        public static void UpdateItemInSPList(SPListItem listItem, IDictionary<string, object> attributes, Dictionary<string, string> enrichedColumns)
        {
            try
            {
                foreach (var item in enrichedColumns)
                {
                    if (listItem.ParentList.Fields.ContainsField(item.Value) && attributes[item.Key] != null)
                    {
                        listItem[item.Value] = attributes[item.Key];
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            listItem.Update();
        }

        /// <summary>
        /// Inside AllowUnsafeUpdateScope for the list's web, adds an optional field for each key
        /// that FilerFields accepts and that no existing field has as its Title. Each new field is
        /// added to the default view, and the view and list are saved once after the loop.
        /// </summary>
        public static void AddColumnsToSharePointList(SPList list, Dictionary<string, string> enrichedColumns)
        {
            using (new AllowUnsafeUpdateScope(list.ParentWeb))
            {
                // The default view is fetched once, so every new column goes into the same view
                // object before the single Update below.
                SPView view = list.DefaultView;
                foreach (var variable in enrichedColumns)
                {
                    string columnName = variable.Key;
                    if (FilerFields(columnName) && list.Fields.Cast<SPField>().FirstOrDefault(item => item.Title == columnName) == null)
                    {
                        // Integer, Double and unrecognised types all become Number fields; Date
                        // becomes DateTime and String becomes Text.
                        switch (variable.Value)
                        {
                            case "esriFieldTypeString":
                                list.Fields.Add(columnName, SPFieldType.Text, false);
                                break;
                            case "esriFieldTypeInteger":
                                list.Fields.Add(columnName, SPFieldType.Number, false);
                                break;
                            case "esriFieldTypeDouble":
                                list.Fields.Add(columnName, SPFieldType.Number, false);
                                break;
                            case "esriFieldTypeDate":
                                list.Fields.Add(columnName, SPFieldType.DateTime, false);
                                break;
                            default:
                                list.Fields.Add(columnName, SPFieldType.Number, false);
                                break;
                        }

                        view.ViewFields.Add(columnName);                       
                    }
                }
                view.Update();
                list.Update();
            }

        }

        /// <summary>
        /// Returns false for seven service bookkeeping names so they never become columns. The
        /// comparison is exact, so "ID" is excluded but "Id" passes.
        /// </summary>
        static bool FilerFields(string fieldName)
        {
            if (fieldName != "__enrichId__" && fieldName != "areaType" &&
                    fieldName != "bufferRadii" && fieldName != "bufferUnits" &&
                    fieldName != "ID" && fieldName != "sourceCountry" && 
                    fieldName != "ObjectId")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one feature per list item, in list order, carrying only the item's Title as
        /// "UniqueId". The geometry is either a point from the ShapeX/ShapeY values or geometry
        /// deserialized from the JSON text in "Shape".
        /// </summary>
        public static List<Feature> GenerateFeatures(SPList list,bool isShapeXY)
        {
            List<Feature> features = new List<Feature>();
            
            foreach (SPListItem item in list.Items)
            {
                Geometry geometry;
                if (isShapeXY)
                {                
                    // Both values must be boxed doubles; a null or another numeric type fails the
                    // cast. The point is always tagged as WKID 4326.
                    geometry = new MapPoint((double)item["ShapeX"], (double)item["ShapeY"],new SpatialReference(4326));
                }
                else
                {
                    geometry = JavaScriptGeometrySerializer.Deserialize((string)item["Shape"]);
                }

                Dictionary<string, object> attributes = new Dictionary<string, object>();
                attributes.Add("UniqueId", item["Title"]);
                features.Add(new Feature()
                {
                    Geometry = geometry,
                    Attributes = attributes
                });
            }
            return features;            
        }

        /// <summary>
        /// Reads the JSON contract stored in the list's "DataEnrichParameter" root folder property
        /// and enriches the single geometry with it. It updates the external table first, when
        /// "EnrichDatabaseTable" is set, and then the list item. Every failure is logged and
        /// rethrown, so a database failure leaves the list item unchanged.
        /// </summary>
        public static void EnrichDataWithGeometry(SPListItem listItem, ESRI.ArcGIS.Client.Geometry.Geometry geometry)
        {
            try
            {
                SPList list = listItem.ParentList;
                string param = list.GetRootFolderProperty("DataEnrichParameter") as string;
                GeoEnrichmentParameterDataContract dataEnrichmentParameters = JsonSerializer.Deserialize<GeoEnrichmentParameterDataContract>(param);


                Feature[] features = new Feature[1]{
                new Feature(){Geometry=(Geometry)geometry}
                };
                // Set before GeoEnrich so the service URL comes from this list's contract.
                GeoEnrichmentHelper.LocationServer = new LocationServer(dataEnrichmentParameters.GeoEnrichServerUrl, 50, 4);
                GeoEnrichmentParameters geoEnrichmentParameters = null;

                // Any failure, not only an expired token, triggers exactly one retry, made with a
                // token requested with true as the last argument. A failure on the retry goes to
                // the outer catch.
                try
                {
                    geoEnrichmentParameters = GeoEnrich(dataEnrichmentParameters, features, TokenProvider.GetToken(list.ParentWeb.Site,PermissionsLevel.Workflow,false));                    
                }
                catch
                {
                    string newToken = TokenProvider.GetToken(list.ParentWeb.Site, PermissionsLevel.Workflow,true);
                    if (string.IsNullOrEmpty(newToken))
                    {
                        throw new Exception(Strings.TokenGenerationFailed);
                    }
                    geoEnrichmentParameters = GeoEnrich(dataEnrichmentParameters, features, newToken);                    
                }

                // Any missing level in this chain, or an empty attribute set, ends in the
                // DataEnrichmentReturnNullMessage exception.
                if (geoEnrichmentParameters != null && geoEnrichmentParameters.Features != null && geoEnrichmentParameters.Features[0] != null && geoEnrichmentParameters.Features[0].Attributes != null && geoEnrichmentParameters.Features[0].Attributes.Count > 0)
                {
                    Dictionary<string, string> enrichedColumns = new Dictionary<string, string>();
                    // Maps each variable Id, which is the attribute key, to its Alias, which is
                    // the column name; a duplicate Id makes Add throw.
                    foreach (PackVariable variable in dataEnrichmentParameters.Variables)
                    {
                        enrichedColumns.Add(variable.Id, variable.Alias);
                    }

                    try
                    {
                        if (list.GetRootFolderProperty("EnrichDatabaseTable") != null)
                        {
                            string connectionString = list.GetRootFolderProperty("EnrichDatabaseTable") as string;
                            BDCDbTableConnection dbTableConnection = JsonSerializer.Deserialize<BDCDbTableConnection>(connectionString);
                            // The item's Title is used as the row key, so it must equal the value
                            // in the table's identity column.
                            UpdateRowInDb(dbTableConnection.BdcDbConnectionString, dbTableConnection.BdcDbTableName, geoEnrichmentParameters.Features[0].Attributes, dbTableConnection.IdentityColumnName, listItem["Title"] as string, enrichedColumns);
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the inner message is kept, prefixed with the database failure text.
                        throw new Exception(string.Format("{0} {1}", Strings.EnrichingExternalDatabaseFailMessage, e.Message));
                    }

                    try
                    {
                        if (list.GetRootFolderProperty("DataEnrichParameter") != null)
                        {
                            // Runs only after the database step succeeded.
                            UpdateItemInSPList(listItem, geoEnrichmentParameters.Features[0].Attributes, enrichedColumns);
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception(string.Format("{0} {1}", Strings.EnrichingSharePointListFailMessage, e.Message));
                    }
                }
                else
                {
                    throw new Exception(Strings.DataEnrichmentReturnNullMessage);
                }
            }
            catch (Exception ex)
            {                
                // Inner wrapped exceptions also pass through here, so each failure is logged once
                // before it propagates.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("Esri", TraceSeverity.Unexpected, EventSeverity.Error),TraceSeverity.Unexpected,ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Writes attributes the caller already has, mapping each field Id to its Alias. Unlike
        /// EnrichDataWithGeometry, it updates the list item before the database and logs nothing,
        /// so a database failure leaves the item already saved.
        /// </summary>
        public static void EnrichDataWithLookupAttributes(SPListItem listItem, List<CustomLocationTypeField> fields, IDictionary<string, object> attributes)
        {
            SPList list = listItem.ParentList;
            Dictionary<string, string> enrichedColumns = new Dictionary<string, string>();

            foreach (CustomLocationTypeField field in fields)
            {
                enrichedColumns.Add(field.Id, field.Alias);
            }

            try
            {
                GeoEnrichmentSharePointHelper.UpdateItemInSPList(listItem, attributes, enrichedColumns);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} {1}", Strings.EnrichingSharePointListFailMessage, e.Message));
            }

            try
            {
                if (list.GetRootFolderProperty("EnrichDatabaseTable") != null)
                {
                    string connectionString = list.GetRootFolderProperty("EnrichDatabaseTable") as string;
                    BDCDbTableConnection dbTableConnection = JsonSerializer.Deserialize<BDCDbTableConnection>(connectionString);
                    GeoEnrichmentSharePointHelper.UpdateRowInDb(dbTableConnection.BdcDbConnectionString, dbTableConnection.BdcDbTableName, attributes, dbTableConnection.IdentityColumnName, listItem["Title"] as string, enrichedColumns);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} {1}", Strings.EnrichingExternalDatabaseFailMessage, e.Message));
            }
        }


       
    }
}
