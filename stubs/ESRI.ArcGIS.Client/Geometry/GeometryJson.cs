// Stand-in for the mapping client API: turns geometries into and out of their REST JSON form (used by the tasks).
namespace ESRI.ArcGIS.Client.Geometry
{
    using System.Collections.Generic;
    using System.Linq;

    internal static class GeometryJson
    {
        public static Geometry Read(IDictionary<string, object> json)
        {
            if (json == null)
                return null;
            // Only the envelope, point, polyline and polygon forms are read here, so a
            // multipoint's JSON (a "points" key) gives null, whereas the library's
            // Geometry.FromJson returns a MultiPoint for it.
            Geometry geometry = null;
            if (json.ContainsKey("xmin"))
                geometry = new Envelope(ToDouble(json["xmin"]), ToDouble(json["ymin"]), ToDouble(json["xmax"]), ToDouble(json["ymax"]));
            else if (json.ContainsKey("x") && json.ContainsKey("y"))
            {
                if (json["x"] == null || json["y"] == null)
                    return null;
                geometry = new MapPoint(ToDouble(json["x"]), ToDouble(json["y"]));
            }
            else if (json.ContainsKey("paths"))
            {
                var polyline = new Polyline();
                foreach (var path in ReadPaths(json["paths"]))
                    polyline.Paths.Add(path);
                geometry = polyline;
            }
            else if (json.ContainsKey("rings"))
            {
                var polygon = new Polygon();
                foreach (var ring in ReadPaths(json["rings"]))
                    polygon.Rings.Add(ring);
                geometry = polygon;
            }
            if (geometry != null)
                geometry.SpatialReference = ReadSpatialReference(json.TryGetValue("spatialReference", out var sr) ? sr as IDictionary<string, object> : null);
            return geometry;
        }

        static IEnumerable<PointCollection> ReadPaths(object paths)
        {
            if (paths is System.Collections.IEnumerable list)
                foreach (var path in list)
                {
                    var points = new PointCollection();
                    if (path is System.Collections.IEnumerable coordinates)
                        foreach (var coordinate in coordinates)
                            if (coordinate is object[] xy && xy.Length >= 2)
                                points.Add(new MapPoint(ToDouble(xy[0]), ToDouble(xy[1])));
                    yield return points;
                }
        }

        public static SpatialReference ReadSpatialReference(IDictionary<string, object> json)
        {
            if (json == null)
                return null;
            var sr = new SpatialReference();
            if (json.TryGetValue("wkid", out var wkid) && wkid != null)
                sr.WKID = System.Convert.ToInt32(wkid, System.Globalization.CultureInfo.InvariantCulture);
            if (json.TryGetValue("wkt", out var wkt))
                sr.WKT = wkt as string;
            return sr;
        }

        /// <summary>A dictionary that JavaScriptSerializer writes as the REST JSON of the geometry.</summary>
        public static Dictionary<string, object> Write(Geometry geometry)
        {
            var json = new Dictionary<string, object>();
            if (geometry is MapPoint point)
            {
                json["x"] = point.X;
                json["y"] = point.Y;
            }
            else if (geometry is Polyline polyline)
                json["paths"] = polyline.Paths.Select(Coordinates).ToArray();
            else if (geometry is Polygon polygon)
                json["rings"] = polygon.Rings.Select(Coordinates).ToArray();
            else if (geometry is Envelope envelope)
            {
                json["xmin"] = envelope.XMin;
                json["ymin"] = envelope.YMin;
                json["xmax"] = envelope.XMax;
                json["ymax"] = envelope.YMax;
            }
            if (geometry.SpatialReference != null)
                json["spatialReference"] = WriteSpatialReference(geometry.SpatialReference);
            return json;
        }

        public static Dictionary<string, object> WriteSpatialReference(SpatialReference spatialReference)
        {
            var json = new Dictionary<string, object>();
            if (spatialReference.WKID > 0)
                json["wkid"] = spatialReference.WKID;
            else
                json["wkt"] = spatialReference.WKT;
            return json;
        }

        /// <summary>The REST geometry type name, e.g. esriGeometryPoint.</summary>
        public static string TypeName(Geometry geometry)
        {
            if (geometry is MapPoint)
                return "esriGeometryPoint";
            if (geometry is Polyline)
                return "esriGeometryPolyline";
            if (geometry is Polygon)
                return "esriGeometryPolygon";
            return "esriGeometryEnvelope";
        }

        static double[][] Coordinates(PointCollection points)
        {
            return points.Select(p => new[] { p.X, p.Y }).ToArray();
        }

        static double ToDouble(object value)
        {
            return System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
