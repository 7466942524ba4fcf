// Stand-in for SQL Server's SqlGeometry, a geometry (planar) value with its SRID. Shapes are held as NetTopologySuite
// geometries: WKB is read and written by its WKB reader and writer, MakeValid is its GeometryFixer, and Deserialize
// reads SQL Server's own binary form.
using System;
using System.Data.SqlTypes;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO;

namespace Microsoft.SqlServer.Types
{
    public class SqlGeometry : INullable
    {
        private readonly Geometry shape;
        private readonly int srid;

        private SqlGeometry(Geometry shape, int srid)
        {
            this.shape = shape;
            this.srid = srid;
        }

        public static SqlGeometry Null { get { return new SqlGeometry(null, 0); } }

        public bool IsNull { get { return shape == null; } }

        public SqlInt32 STSrid { get { return IsNull ? SqlInt32.Null : new SqlInt32(srid); } }

        public static SqlGeometry STGeomFromWKB(SqlBytes wkb, int srid)
        {
            if (wkb == null || wkb.IsNull)
                return Null;
            Geometry read;
            try
            {
                read = new WKBReader().Read(wkb.Value);
            }
            catch (ParseException ex)
            {
                throw new FormatException("The well-known binary (WKB) input is not valid.", ex);
            }
            read.SRID = srid;
            return new SqlGeometry(read, srid);
        }

        public SqlBytes STAsBinary()
        {
            if (IsNull)
                return SqlBytes.Null;
            return new SqlBytes(new WKBWriter(ByteOrder.LittleEndian, false, false).Write(shape));
        }

        public SqlGeometry MakeValid()
        {
            if (IsNull || shape.IsValid)
                return this;
            Geometry fixedShape = GeometryFixer.Fix(shape);
            fixedShape.SRID = srid;
            return new SqlGeometry(fixedShape, srid);
        }

        public SqlBoolean STIsValid()
        {
            return IsNull ? SqlBoolean.Null : new SqlBoolean(shape.IsValid);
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

        public override string ToString()
        {
            return IsNull ? "Null" : new WKTWriter().Write(shape);
        }
    }
}
