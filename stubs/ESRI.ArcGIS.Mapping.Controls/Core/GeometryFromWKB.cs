// Stand-in for the mapping framework: reads OGC well-known binary (points, line strings, polygons and their multi forms) into geometries.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ESRI.ArcGIS.Client.Geometry;

    public static class GeometryFromWKB
    {
        public static Geometry Parse(byte[] wkb)
        {
            using (var reader = new BinaryReader(new MemoryStream(wkb)))
                return Read(reader);
        }

        static Geometry Read(BinaryReader reader)
        {
            bool littleEndian = reader.ReadByte() == 1;
            uint type = ReadUInt(reader, littleEndian);
            switch (type)
            {
                case 1:
                    return ReadPoint(reader, littleEndian);
                case 2:
                    var line = new Polyline();
                    line.Paths.Add(ReadPoints(reader, littleEndian));
                    return line;
                case 3:
                    var polygon = new Polygon();
                    foreach (var ring in ReadRings(reader, littleEndian))
                        polygon.Rings.Add(ring);
                    return polygon;
                case 5:
                case 6:
                    // Multi line strings and multi polygons: their parts' paths or rings in one geometry.
                    uint count = ReadUInt(reader, littleEndian);
                    Geometry multi = type == 5 ? (Geometry)new Polyline() : new Polygon();
                    for (int i = 0; i < count; i++)
                    {
                        var part = Read(reader);
                        if (part is Polyline l)
                            foreach (var path in l.Paths)
                                ((Polyline)multi).Paths.Add(path);
                        else if (part is Polygon p)
                            foreach (var ring in p.Rings)
                                ((Polygon)multi).Rings.Add(ring);
                    }
                    return multi;
                default:
                    throw new NotSupportedException("WKB geometry type " + type + " is not supported.");
            }
        }

        static IEnumerable<PointCollection> ReadRings(BinaryReader reader, bool littleEndian)
        {
            uint count = ReadUInt(reader, littleEndian);
            var rings = new List<PointCollection>();
            for (int i = 0; i < count; i++)
                rings.Add(ReadPoints(reader, littleEndian));
            return rings;
        }

        static PointCollection ReadPoints(BinaryReader reader, bool littleEndian)
        {
            uint count = ReadUInt(reader, littleEndian);
            var points = new PointCollection();
            for (int i = 0; i < count; i++)
                points.Add(ReadPoint(reader, littleEndian));
            return points;
        }

        static MapPoint ReadPoint(BinaryReader reader, bool littleEndian)
        {
            return new MapPoint(ReadDouble(reader, littleEndian), ReadDouble(reader, littleEndian));
        }

        static uint ReadUInt(BinaryReader reader, bool littleEndian)
        {
            var bytes = reader.ReadBytes(4);
            if (littleEndian != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        static double ReadDouble(BinaryReader reader, bool littleEndian)
        {
            var bytes = reader.ReadBytes(8);
            if (littleEndian != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToDouble(bytes, 0);
        }
    }
}
