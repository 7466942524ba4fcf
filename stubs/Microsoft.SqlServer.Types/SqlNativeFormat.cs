// Stand-in helper for the SQL Server spatial types: reads the binary form SQL Server stores geography and
// geometry values in (SRID, version, flags, points, figures, shapes) into a NetTopologySuite geometry. Geography
// points are stored latitude first; the geometry made here holds x = longitude, y = latitude, as WKB does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;

namespace Microsoft.SqlServer.Types
{
    internal static class SqlNativeFormat
    {
        private struct Figure { internal byte Attribute; internal int PointOffset; }
        private struct Shape { internal int Parent; internal int FigureOffset; internal byte Type; }

        internal static Geometry Read(byte[] data, bool geography, out int srid)
        {
            using (BinaryReader r = new BinaryReader(new MemoryStream(data)))
            {
                srid = r.ReadInt32();
                if (srid == -1)
                    return null;
                byte version = r.ReadByte();
                if (version != 1 && version != 2)
                    throw new FormatException("Unknown spatial serialization version " + version + ".");
                byte flags = r.ReadByte();
                bool hasZ = (flags & 0x01) != 0, hasM = (flags & 0x02) != 0;
                bool singlePoint = (flags & 0x08) != 0, singleLine = (flags & 0x10) != 0;
                GeometryFactory factory = new GeometryFactory(new PrecisionModel(), srid);

                int pointCount = singlePoint ? 1 : singleLine ? 2 : r.ReadInt32();
                Coordinate[] points = new Coordinate[pointCount];
                for (int i = 0; i < pointCount; i++)
                {
                    double a = r.ReadDouble(), b = r.ReadDouble();
                    points[i] = geography ? new CoordinateZ(b, a, double.NaN) : new CoordinateZ(a, b, double.NaN);
                }
                if (hasZ)
                    for (int i = 0; i < pointCount; i++) points[i].Z = r.ReadDouble();
                // M values are read past and dropped, so the result has no measures, whereas SQL
                // Server's SqlGeometry and SqlGeography keep M.
                if (hasM)
                    for (int i = 0; i < pointCount; i++) r.ReadDouble();
                if (singlePoint)
                    return factory.CreatePoint(points[0]);
                if (singleLine)
                    return factory.CreateLineString(points);

                Figure[] figures = new Figure[r.ReadInt32()];
                for (int i = 0; i < figures.Length; i++)
                    figures[i] = new Figure { Attribute = r.ReadByte(), PointOffset = r.ReadInt32() };
                Shape[] shapes = new Shape[r.ReadInt32()];
                for (int i = 0; i < shapes.Length; i++)
                    shapes[i] = new Shape { Parent = r.ReadInt32(), FigureOffset = r.ReadInt32(), Type = r.ReadByte() };
                if (shapes.Length == 0)
                    return factory.CreateGeometryCollection();
                return Build(factory, 0, points, figures, shapes);
            }
        }

        private static Coordinate[] FigurePoints(int figure, Coordinate[] points, Figure[] figures)
        {
            int start = figures[figure].PointOffset;
            int end = figure + 1 < figures.Length ? figures[figure + 1].PointOffset : points.Length;
            return points.Skip(start).Take(end - start).ToArray();
        }

        // The figures of a shape run up to the next shape that has figures of its own.
        private static IEnumerable<int> ShapeFigures(int shape, Figure[] figures, Shape[] shapes)
        {
            int start = shapes[shape].FigureOffset;
            if (start < 0)
                yield break;
            int end = figures.Length;
            for (int s = shape + 1; s < shapes.Length; s++)
            {
                if (shapes[s].FigureOffset >= 0)
                {
                    end = shapes[s].FigureOffset;
                    break;
                }
            }
            for (int f = start; f < end; f++)
                yield return f;
        }

        private static Geometry Build(GeometryFactory factory, int shape, Coordinate[] points, Figure[] figures, Shape[] shapes)
        {
            List<int> own = ShapeFigures(shape, figures, shapes).ToList();
            switch (shapes[shape].Type)
            {
                case 1:
                    return own.Count == 0 ? factory.CreatePoint() : factory.CreatePoint(FigurePoints(own[0], points, figures)[0]);
                case 2:
                    return factory.CreateLineString(own.Count == 0 ? new Coordinate[0] : FigurePoints(own[0], points, figures));
                case 3:
                    if (own.Count == 0)
                        return factory.CreatePolygon();
                    LinearRing shell = factory.CreateLinearRing(FigurePoints(own[0], points, figures));
                    LinearRing[] holes = own.Skip(1).Select(f => factory.CreateLinearRing(FigurePoints(f, points, figures))).ToArray();
                    return factory.CreatePolygon(shell, holes);
            }
            List<Geometry> children = new List<Geometry>();
            for (int s = shape + 1; s < shapes.Length; s++)
            {
                if (shapes[s].Parent == shape)
                    children.Add(Build(factory, s, points, figures, shapes));
            }
            switch (shapes[shape].Type)
            {
                case 4: return factory.CreateMultiPoint(children.Cast<Point>().ToArray());
                case 5: return factory.CreateMultiLineString(children.Cast<LineString>().ToArray());
                case 6: return factory.CreateMultiPolygon(children.Cast<Polygon>().ToArray());
                case 7: return factory.CreateGeometryCollection(children.ToArray());
                // Shape types 8 to 11 (circular string, compound curve, curve polygon, full globe)
                // end here in this throw, and the arc segments that version 2 data may carry after
                // the shapes are never read, whereas SQL Server's own types read both.
                default: throw new FormatException("Unknown spatial shape type " + shapes[shape].Type + ".");
            }
        }
    }
}
