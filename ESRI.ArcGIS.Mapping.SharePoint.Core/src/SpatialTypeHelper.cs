/*
 * Reprojects spatial values between SQL Server geography and geometry types and Esri client
 * geometries by calling a remote ArcGIS geometry service, and writes the results into BDC entity
 * instances as Esri JSON or X/Y values. Every conversion follows the same path. The SQL value is
 * written as well-known binary and parsed into an Esri Geometry stamped with the source SRID. The
 * service's Project operation then reprojects it, and the result is either written back to WKB and
 * rebuilt as a SQL type at the target SRID, or serialized to JSON. Single-value methods make one
 * service request per value. Batch methods project a whole list in one request and depend on
 * result positions matching input positions.
 */
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;
using Microsoft.BusinessData.Runtime;
using Microsoft.SqlServer.Types;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// All members are static and keep no state; each projecting call builds its own
    /// GeometryService from the URL it is given.
    /// </summary>
    public class SpatialTypeHelper
    {
        #region public static methods (apis)

        /// <summary>
        /// Converts a SqlGeography instance to another representation of SqlGeography instance.
        ///   with new SRID and original values the same.
        /// </summary>
        /// <param name="geogrpahy">The SqlGeography instance that will be converted.</param>
        /// <param name="toSrid">The new SRID value.</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        /// <returns>SqlGeography instance.</returns>
        public static SqlGeography SqlGeographyToSqlGeography(SqlGeography geogrpahy, int toSrid, string geometryServiceUrl)
        {
            // STAsBinary gives plain OGC well-known binary, which carries no SRID, so the SRID
            // must be copied separately two lines below; the instance must not be SQL Null, since
            // reading Value on null bytes throws.
            SqlBytes bytes = geogrpahy.STAsBinary();
            Geometry geometry = ESRI.ArcGIS.Mapping.Core.GeometryFromWKB.Parse(bytes.Value);
            // The source SRID is set so the geometry service knows which system the coordinates
            // are in; STSrid is a SqlInt32, and the cast throws if it is Null.
            geometry.SpatialReference = new SpatialReference((int)geogrpahy.STSrid);
            // Projection and the rebuild into a SqlGeography at toSrid both happen inside
            // EsriGeometryToSqlGeography.
            return EsriGeometryToSqlGeography(geometry, toSrid, geometryServiceUrl);
        }

        /// <summary>
        /// Converts a SqlGeography instance to another representation of SqlGeometry instance.
        ///   with new SRID and original values the same.
        /// </summary>
        /// <param name="geogrpahy">The SqlGeography instance that will be converted.</param>
        /// <param name="toSrid">The new SRID value.</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        /// <returns>SqlGeometry instance.</returns>
        public static SqlGeometry SqlGeographyToSqlGeometry(SqlGeography geogrpahy, int toSrid, string geometryServiceUrl)
        {
            // Uses the same parse-and-stamp steps as SqlGeographyToSqlGeography; only the final
            // call differs, producing a planar SqlGeometry instead.
            SqlBytes bytes = geogrpahy.STAsBinary();
            Geometry geometry = ESRI.ArcGIS.Mapping.Core.GeometryFromWKB.Parse(bytes.Value);
            geometry.SpatialReference = new SpatialReference((int)geogrpahy.STSrid);
            return EsriGeometryToSqlGeometry(geometry, toSrid, geometryServiceUrl);
        }

        /// <summary>
        /// Converts a SqlGeometry instance to another representation of SqlGeography instance.
        ///   with new SRID and original values the same.
        /// </summary>
        /// <param name="geometry">The SqlGeometry instance that will be converted.</param>
        /// <param name="toSrid">The new SRID value.</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        /// <returns>SqlGeography instance.</returns>
        public static SqlGeography SqlGeometryToSqlGeography(SqlGeometry geometry, int toSrid, string geometryServiceUrl)
        {
            // Geometry and geography share the WKB layout, so a planar value is parsed the same
            // way and becomes geography only after projection; setShapeColumn takes this path for
            // geometry columns.
            SqlBytes bytes = geometry.STAsBinary();
            Geometry g = ESRI.ArcGIS.Mapping.Core.GeometryFromWKB.Parse(bytes.Value);
            g.SpatialReference = new SpatialReference((int)geometry.STSrid);
            return EsriGeometryToSqlGeography(g, toSrid, geometryServiceUrl);
        }

        /// <summary>
        /// Converts a ESRI geometry instance to another representation of ESRI geometry instance.
        ///   with new SRID and original values the same.
        /// </summary>
        /// <param name="geometry">The ESRI geometry instance that will be converted.</param>
        /// <param name="toSrid">The new SRID value.</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        /// <returns>ESRI geometry instance.</returns>
        public static Geometry EsriGeometryToEsriGeometry(Geometry geometry, int toSrid, string geometryServiceUrl)
        {

            // Each call creates a new service client, so nothing is shared between calls; the
            // geometry is wrapped in a one-item Graphic list because Project works on graphics.
            GeometryService geometryService = new GeometryService(geometryServiceUrl);
            List<Graphic> graphics = new List<Graphic>();
            graphics.Add(new Graphic() { Geometry = geometry });
            // Project runs synchronously and blocks until the service answers; null and false are
            // passed for its last two arguments.
            IList<Graphic> projected = geometryService.Project(graphics, new SpatialReference(toSrid), null, false);

            // One graphic went in, so the only result sits at index 0; an empty result list would
            // throw ArgumentOutOfRangeException here.
            return projected[0].Geometry;
        }

        /// <summary>
        /// Converts a ESRI geometry instance to another representation of SqlGeography instance.
        ///   with new SRID and original values the same.
        /// </summary>
        /// <param name="geometry">The ESRI geometry instance that will be converted.</param>
        /// <param name="toSrid">The new SRID value.</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        /// <returns>SqlGeography instance.</returns>
        public static SqlGeography EsriGeometryToSqlGeography(Geometry geometry, int toSrid, string geometryServiceUrl)
        {
            Geometry projected = EsriGeometryToEsriGeometry(geometry, toSrid, geometryServiceUrl);

            // The projected geometry is written back to WKB and read with toSrid, because WKB
            // drops the spatial reference the service returned; MakeValid then turns any shape
            // that is not valid for the SQL type into a valid instance. Example: a polygon at SRID
            // 3857 projected with toSrid 4326 comes back as a SqlGeography whose STSrid is 4326.
            return SqlGeography.STGeomFromWKB(new SqlBytes(ESRI.ArcGIS.Mapping.Core.GeometryToWKB.Write(projected)), toSrid).MakeValid();
        }

        /// <summary>
        /// Converts a ESRI geometry instance to another representation of SqlGeometry instance.
        ///   with new SRID and original values the same.
        /// </summary>
        /// <param name="geometry">The ESRI geometry instance that will be converted.</param>
        /// <param name="toSrid">The new SRID value.</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        /// <returns>SqlGeometry instance.</returns>
        public static SqlGeometry EsriGeometryToSqlGeometry(Geometry geometry, int toSrid, string geometryServiceUrl)
        {
            Geometry projected = EsriGeometryToEsriGeometry(geometry, toSrid, geometryServiceUrl);

            // Works like the geography version, but the WKB is read as a planar SqlGeometry with
            // toSrid.
            return SqlGeometry.STGeomFromWKB(new SqlBytes(ESRI.ArcGIS.Mapping.Core.GeometryToWKB.Write(projected)), toSrid).MakeValid();
        }

        /// <summary>
        /// Converts a SqlGeography instance to a json string (esri json).
        /// </summary>
        /// <param name="geography">The SqlGeography instance that will be converted.</param>
        /// <returns>esri json string.</returns>
        public static string SqlGeographyToJson(SqlGeography geography)
        {
            // No projection happens here, so the JSON keeps the geography's own coordinates; the
            // SRID is copied from STSrid because the WKB lacks it.
            SqlBytes bytes = geography.STAsBinary();
            Geometry geometry = ESRI.ArcGIS.Mapping.Core.GeometryFromWKB.Parse(bytes.Value);
            geometry.SpatialReference = new SpatialReference((int)geography.STSrid);
            return ESRI.ArcGIS.Mapping.Core.JavaScriptGeometrySerializer.Serialize(geometry);
        }

        /// <summary>
        /// Converts a SqlGeometry instance to a json string (esri json).
        /// </summary>
        /// <param name="geometry">The SqlGeometry instance that will be converted.</param>
        /// <returns>esri json string.</returns>
        public static string SqlGeometryToJson(SqlGeometry geometry)
        {
            // This is the planar counterpart of SqlGeographyToJson and also skips projection.
            SqlBytes bytes = geometry.STAsBinary();
            Geometry g = ESRI.ArcGIS.Mapping.Core.GeometryFromWKB.Parse(bytes.Value);
            g.SpatialReference = new SpatialReference((int)geometry.STSrid);
            return ESRI.ArcGIS.Mapping.Core.JavaScriptGeometrySerializer.Serialize(g);
        }
        #region methods to special optimized for performance

        /// <summary>
        /// Converts a database Spatial Column (SqlBytes) into BDC Shape Column (string format) - single instance.
        /// </summary>
        /// <param name="spatialType">The native spatial type of the database table.</param>
        /// <param name="dt">ref to the BDC Entity Instance (output)</param>
        /// <param name="bytes">The database Spatial Column (SqlBytes).</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        public static void setShapeColumn(string spatialType, DynamicType dt, SqlBytes bytes, string geometryServiceUrl)
        {
            // The type is matched by exact, case-sensitive full type name; any other string,
            // including null, matches neither branch and leaves dt unchanged.
            if (spatialType == "Microsoft.SqlServer.Types.SqlGeography")
            {
                // Deserialize reads SQL Server's own storage format, not WKB, so bytes must be the
                // raw column value; a null result skips the row and leaves its shape column unset.
                SqlGeography sg = SqlGeography.Deserialize(bytes);
                if (sg != null)
                {
                    // Each row is projected to SRID 4326 with its own service request and then
                    // serialized to JSON; for many rows, setShapeColumns does the same work in one
                    // request.
                    SqlGeography sg2 = SpatialTypeHelper.SqlGeographyToSqlGeography(sg,
                        4326, geometryServiceUrl);
                    dt["BCSShapeColumn"] = SpatialTypeHelper.SqlGeographyToJson(sg2);
                }
            }
            else if (spatialType == "Microsoft.SqlServer.Types.SqlGeometry")
            {
                SqlGeometry sg = SqlGeometry.Deserialize(bytes);
                if (sg != null)
                {
                    // A geometry column is turned into geography during projection, so both
                    // branches store the same kind of JSON in BCSShapeColumn.
                    SqlGeography sg2 = SpatialTypeHelper.SqlGeometryToSqlGeography(sg,
                            4326, geometryServiceUrl);
                    dt["BCSShapeColumn"] = SpatialTypeHelper.SqlGeographyToJson(sg2);
                }
            }           
        }

        /// <summary>
        /// Converts a BDC Shape Column into esri json format (fastest!) - handles bulk records (batch mode)
        /// </summary>
        /// <param name="returnValues">MODIFIED! here to a ref List of BDC Entity Instances.</param>
        /// <param name="graphics">list of ESRI Client SDK Graphics (note: Graphics must have a Geometry with a Spatial Reference of GCS).</param>
        /// <param name="nonNullGeometryIndex">list of ints where each item in the list is an int that indicates which BDC entity instance should be modified.</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        public static void setShapeColumns(ref List<DynamicType> returnValues, List<Graphic> graphics, List<int> nonNullGeometryIndex, string geometryServiceUrl)
        {
            // All graphics are projected to SPConstants.GCSSpatialReference in a single request,
            // so the batch costs one round trip instead of one per row.
            GeometryService geometryService = new GeometryService(geometryServiceUrl);
            IList<Graphic> projected = geometryService.Project(graphics, SPConstants.GCSSpatialReference, null, false);
            // The graphics list, nonNullGeometryIndex and the result list must line up position
            // for position: result i goes to the row numbered nonNullGeometryIndex[i]. Example:
            // with five rows where only rows 1 and 3 have shapes, graphics holds two items and the
            // index list is [1, 3]; result 0 fills row 1, result 1 fills row 3, and rows 0, 2 and
            // 4 get no shape column.
            for (int i = 0; i < projected.Count; i++)
            {
                // Rows are changed in place through the DynamicType indexer, and the list itself
                // is never replaced; an index past the end of returnValues throws.
                returnValues[nonNullGeometryIndex[i]]["BCSShapeColumn"] = ESRI.ArcGIS.Mapping.Core.JavaScriptGeometrySerializer.Serialize(projected[i].Geometry);
            }
        }

        /// <summary>
        /// Sets the BDC Shape X and Y columns from projected point geometries - handles bulk records (batch mode)
        /// </summary>
        /// <param name="returnValues">MODIFIED! here to a ref List of BDC Entity Instances.</param>
        /// <param name="graphics">list of ESRI Client SDK Graphics (note: Graphics must have a Geometry with a Spatial Reference of GCS).</param>
        /// <param name="nonNullGeometryIndex">list of ints where each item in the list is an int that indicates which BDC entity instance should be modified.</param>
        /// <param name="geometryServiceUrl">The ArcGIS Geometry Service URL.</param>
        public static void setShapeXYColumns(ref List<DynamicType> returnValues, List<Graphic> graphics, List<int> nonNullGeometryIndex, string geometryServiceUrl)
        {
            GeometryService geometryService = new GeometryService(geometryServiceUrl);
            // This uses the same single batch request as setShapeColumns, with the same
            // position-for-position pairing of results, graphics and indexes.
            IList<Graphic> projected = geometryService.Project(graphics, SPConstants.GCSSpatialReference, null, false);
            for (int i = 0; i < projected.Count; i++)
            {
                // Only point results write coordinates; a line or polygon result is skipped, so
                // that row gets no BCSShapeX or BCSShapeY.
                if (projected[i].Geometry is MapPoint)
                {
                    // X and Y are stored as the projected point's double values in the target
                    // reference, not the input coordinates.
                    returnValues[nonNullGeometryIndex[i]]["BCSShapeX"] = ((MapPoint)projected[i].Geometry).X;
                    returnValues[nonNullGeometryIndex[i]]["BCSShapeY"] = ((MapPoint)projected[i].Geometry).Y;
                }
            }
        }
        #endregion
        #endregion
    }
}
