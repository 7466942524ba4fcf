// Stand-in for SQL Server's SqlGeography, a geography (round-earth) value with its SRID. Shapes are held as NetTopologySuite
// geometries (SqlSpatialValue holds what both spatial types share); Deserialize reads SQL Server's own binary form.
using System.Data.SqlTypes;
using NetTopologySuite.Geometries;

namespace Microsoft.SqlServer.Types
{
    public class SqlGeography : SqlSpatialValue
    {
        private SqlGeography(Geometry shape, int srid)
            : base(shape, srid)
        {
        }

        public static SqlGeography Null { get { return new SqlGeography(null, 0); } }

        // A point at a latitude and longitude; its WKB holds the longitude as x and the latitude as y.
        public static SqlGeography Point(double latitude, double longitude, int srid)
        {
            return new SqlGeography(new GeometryFactory(new PrecisionModel(), srid).CreatePoint(new Coordinate(longitude, latitude)), srid);
        }

        public static SqlGeography STGeomFromWKB(SqlBytes wkb, int srid)
        {
            Geometry read = ReadWkb(wkb, srid);
            return read == null ? Null : new SqlGeography(read, srid);
        }

        public SqlGeography MakeValid()
        {
            Geometry fixedShape = FixedShape();
            return fixedShape == null ? this : new SqlGeography(fixedShape, srid);
        }

        // Reads a value in the binary form SQL Server stores and sends it in.
        public static SqlGeography Deserialize(SqlBytes bytes)
        {
            if (bytes == null || bytes.IsNull)
                return Null;
            int id;
            Geometry read = SqlNativeFormat.Read(bytes.Value, true, out id);
            return read == null ? Null : new SqlGeography(read, id);
        }
    }
}
