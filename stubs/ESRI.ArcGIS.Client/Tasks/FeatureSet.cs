// Stand-in for the mapping client API: a set of features read from the REST feature-set JSON
// (attributes, and point, polyline and polygon geometry as the JSON carries them).
namespace ESRI.ArcGIS.Client.Tasks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Web.Script.Serialization;
    using ESRI.ArcGIS.Client.Geometry;

    public class FeatureSet
    {
        public IList<Graphic> Features { get; set; } = new List<Graphic>();

        public SpatialReference SpatialReference { get; set; }

        public static FeatureSet FromJson(string json)
        {
            var root = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json) as IDictionary<string, object>;
            return root == null ? null : FromDictionary(root);
        }

        internal static FeatureSet FromDictionary(IDictionary<string, object> root)
        {
            var featureSet = new FeatureSet { SpatialReference = ReadSpatialReference(Get(root, "spatialReference")) };
            var features = Get(root, "features") as IEnumerable;
            if (features != null)
                foreach (var item in features)
                {
                    var feature = item as IDictionary<string, object>;
                    if (feature == null)
                        continue;
                    var graphic = new Graphic();
                    var attributes = Get(feature, "attributes") as IDictionary<string, object>;
                    if (attributes != null)
                        foreach (var pair in attributes)
                            graphic.Attributes[pair.Key] = pair.Value is decimal d ? (object)(double)d : pair.Value;
                    var geometry = Get(feature, "geometry") as IDictionary<string, object>;
                    if (geometry != null)
                    {
                        graphic.Geometry = ReadGeometry(geometry);
                        if (graphic.Geometry != null && graphic.Geometry.SpatialReference == null)
                            graphic.Geometry.SpatialReference = featureSet.SpatialReference;
                    }
                    featureSet.Features.Add(graphic);
                }
            return featureSet;
        }

        internal static Geometry ReadGeometry(IDictionary<string, object> json)
        {
            Geometry geometry = null;
            if (json.ContainsKey("x") && json.ContainsKey("y"))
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
                geometry.SpatialReference = ReadSpatialReference(Get(json, "spatialReference"));
            return geometry;
        }

        static IEnumerable<PointCollection> ReadPaths(object paths)
        {
            if (paths is IEnumerable list)
                foreach (var path in list)
                {
                    var points = new PointCollection();
                    if (path is IEnumerable coordinates)
                        foreach (var coordinate in coordinates)
                            if (coordinate is object[] xy && xy.Length >= 2)
                                points.Add(new MapPoint(ToDouble(xy[0]), ToDouble(xy[1])));
                    yield return points;
                }
        }

        static SpatialReference ReadSpatialReference(object value)
        {
            var json = value as IDictionary<string, object>;
            if (json == null)
                return null;
            var sr = new SpatialReference();
            if (json.TryGetValue("wkid", out var wkid) && wkid != null)
                sr.WKID = Convert.ToInt32(wkid, CultureInfo.InvariantCulture);
            if (json.TryGetValue("wkt", out var wkt))
                sr.WKT = wkt as string;
            return sr;
        }

        static object Get(IDictionary<string, object> json, string key)
        {
            return json.TryGetValue(key, out var value) ? value : null;
        }

        static double ToDouble(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
