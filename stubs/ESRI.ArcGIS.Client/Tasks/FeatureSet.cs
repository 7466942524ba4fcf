// Stand-in for the mapping client API: a set of features read from the REST feature-set JSON
// (attributes, and point, polyline and polygon geometry as the JSON carries them).
namespace ESRI.ArcGIS.Client.Tasks
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;
    using ESRI.ArcGIS.Client.Geometry;

    /// <summary>
    /// Builds a feature set from REST feature-set JSON: each object in "features" becomes a graphic
    /// with its attributes and geometry, and a geometry without its own spatial reference takes the
    /// set's.
    /// </summary>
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
            var featureSet = new FeatureSet { SpatialReference = GeometryJson.ReadSpatialReference(Get(root, "spatialReference") as IDictionary<string, object>) };
            var features = Get(root, "features") as IEnumerable;
            if (features != null)
                foreach (var item in features)
                {
                    var feature = item as IDictionary<string, object>;
                    if (feature == null)
                        continue;
                    var graphic = new Graphic();
                    RestRequest.CopyAttributes(Get(feature, "attributes"), graphic.Attributes);
                    var geometry = Get(feature, "geometry") as IDictionary<string, object>;
                    if (geometry != null)
                    {
                        graphic.Geometry = GeometryJson.Read(geometry);
                        if (graphic.Geometry != null && graphic.Geometry.SpatialReference == null)
                            graphic.Geometry.SpatialReference = featureSet.SpatialReference;
                    }
                    featureSet.Features.Add(graphic);
                }
            return featureSet;
        }

        static object Get(IDictionary<string, object> json, string key)
        {
            return json.TryGetValue(key, out var value) ? value : null;
        }
    }
}
