// Stand-in for the mapping framework: writes geometries as OGC well-known binary (little endian). Each
// polygon ring that turns clockwise starts a new polygon, the rings after it are its holes.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ESRI.ArcGIS.Client.Geometry;

    public static class GeometryToWKB
    {
        public static byte[] Write(Geometry geometry)
        {
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                if (geometry is MapPoint point)
                {
                    Header(writer, 1);
                    writer.Write(point.X);
                    writer.Write(point.Y);
                }
                else if (geometry is Polyline polyline)
                {
                    if (polyline.Paths.Count == 1)
                        LineString(writer, polyline.Paths[0]);
                    else
                    {
                        Header(writer, 5);
                        writer.Write((uint)polyline.Paths.Count);
                        foreach (var path in polyline.Paths)
                            LineString(writer, path);
                    }
                }
                else if (geometry is Polygon polygon)
                {
                    var parts = new List<List<PointCollection>>();
                    foreach (var ring in polygon.Rings)
                    {
                        if (parts.Count == 0 || IsClockwise(ring))
                            parts.Add(new List<PointCollection>());
                        parts[parts.Count - 1].Add(ring);
                    }
                    if (parts.Count == 1)
                        PolygonPart(writer, parts[0]);
                    else
                    {
                        Header(writer, 6);
                        writer.Write((uint)parts.Count);
                        foreach (var part in parts)
                            PolygonPart(writer, part);
                    }
                }
                else
                    throw new NotSupportedException("Only points, polylines and polygons are written as WKB.");
                writer.Flush();
                return stream.ToArray();
            }
        }

        static void Header(BinaryWriter writer, uint type)
        {
            writer.Write((byte)1);
            writer.Write(type);
        }

        static void LineString(BinaryWriter writer, PointCollection points)
        {
            Header(writer, 2);
            Points(writer, points);
        }

        static void PolygonPart(BinaryWriter writer, List<PointCollection> rings)
        {
            Header(writer, 3);
            writer.Write((uint)rings.Count);
            foreach (var ring in rings)
                Points(writer, ring);
        }

        static void Points(BinaryWriter writer, PointCollection points)
        {
            writer.Write((uint)points.Count);
            foreach (var p in points)
            {
                writer.Write(p.X);
                writer.Write(p.Y);
            }
        }

        static bool IsClockwise(PointCollection ring)
        {
            double area = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                var a = ring[i];
                var b = ring[(i + 1) % ring.Count];
                area += (b.X - a.X) * (b.Y + a.Y);
            }
            return area > 0;
        }
    }
}
