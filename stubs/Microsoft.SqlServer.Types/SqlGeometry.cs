// Stand-in for SQL Server's SqlGeometry, a geometry (planar) value with its SRID. Shapes are held as NetTopologySuite
// geometries (SqlSpatialValue holds what both spatial types share); Deserialize reads SQL Server's own binary form.
using System.Data.SqlTypes;
using NetTopologySuite.Geometries;

namespace Microsoft.SqlServer.Types
{
    public class SqlGeometry : SqlSpatialValue
    {
        private SqlGeometry(Geometry shape, int srid)
            : base(shape, srid)
        {
        }

        public static SqlGeometry Null { get { return new SqlGeometry(null, 0); } }

        public static SqlGeometry STGeomFromWKB(SqlBytes wkb, int srid)
        {
            Geometry read = ReadWkb(wkb, srid);
            return read == null ? Null : new SqlGeometry(read, srid);
        }

        public SqlGeometry MakeValid()
        {
            Geometry fixedShape = FixedShape();
            return fixedShape == null ? this : new SqlGeometry(fixedShape, srid);
        }

        // Reads a value in the binary form SQL Server stores and sends it in.
        public static SqlGeometry Deserialize(SqlBytes bytes)
        {
            if (bytes == null || bytes.IsNull)
                return Null;
            int id;
            Geometry read = SqlNativeFormat.Read(bytes.Value, false, out id);
            return read == null ? Null : new SqlGeometry(read, id);
        }
    }
}
