// Stand-in helper for the SQL Server spatial types: what SqlGeography and SqlGeometry share, a NetTopologySuite shape
// with its SRID (none is a Null value), written as WKB or WKT; WKB is read and shapes are
// made valid (GeometryFixer) here for both.
using System;
using System.Data.SqlTypes;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO;

namespace Microsoft.SqlServer.Types
{
    public abstract class SqlSpatialValue : INullable
    {
        internal readonly Geometry shape;
        internal readonly int srid;

        internal SqlSpatialValue(Geometry shape, int srid)
        {
            this.shape = shape;
            this.srid = srid;
        }

        public bool IsNull { get { return shape == null; } }

        public SqlInt32 STSrid { get { return IsNull ? SqlInt32.Null : new SqlInt32(srid); } }

        public SqlBytes STAsBinary()
        {
            if (IsNull)
                return SqlBytes.Null;
            return new SqlBytes(new WKBWriter(ByteOrder.LittleEndian, false, false).Write(shape));
        }

        public override string ToString()
        {
            return IsNull ? "Null" : new WKTWriter().Write(shape);
        }

        // The shape the WKB holds, with the SRID given; null for a null input.
        internal static Geometry ReadWkb(SqlBytes wkb, int srid)
        {
            if (wkb == null || wkb.IsNull)
                return null;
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
            return read;
        }

        // The shape made valid, or null when the value is Null or already valid.
        internal Geometry FixedShape()
        {
            if (IsNull || shape.IsValid)
                return null;
            Geometry fixedShape = GeometryFixer.Fix(shape);
            fixedShape.SRID = srid;
            return fixedShape;
        }
    }
}
