// Stand-in for the mapping client API: the geometry service task; Project posts the geometries to <url>/project over HTTP.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;
    using ESRI.ArcGIS.Client.Geometry;

    /// <summary>
    /// Posts the geometries to the project operation under the first graphic's geometry type and
    /// reference, and returns the answer's geometries in order, each with its matching input
    /// graphic's attributes.
    /// </summary>
    public class GeometryService
    {
        public GeometryService() { }

        public GeometryService(string url)
        {
            Url = url;
        }

        public string Url { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Projects the graphics' geometries, which share the first one's spatial reference, into
        /// outSpatialReference. Returns new graphics in the same order with the same attributes.
        /// </summary>
        public IList<Graphic> Project(IList<Graphic> graphics, SpatialReference outSpatialReference, object datumTransform, bool transformForward)
        {
            var result = new List<Graphic>();
            if (graphics == null || graphics.Count == 0)
                return result;
            var first = graphics[0].Geometry;
            var geometries = new Dictionary<string, object>
            {
                { "geometryType", GeometryJson.TypeName(first) },
                { "geometries", graphics.Select(g => WithoutReference(GeometryJson.Write(g.Geometry))).ToArray() }
            };
            // datumTransform is not sent in this stub, unlike the library, which passes it on as
            // the transformation.
            var form = new Dictionary<string, string>
            {
                { "geometries", new JavaScriptSerializer().Serialize(geometries) },
                { "inSR", RestRequest.SpatialReferenceText(first.SpatialReference) },
                { "outSR", RestRequest.SpatialReferenceText(outSpatialReference) },
                { "transformForward", transformForward ? "true" : "false" },
                { "token", Token }
            };
            var root = RestRequest.Post(Url.TrimEnd('/') + "/project", form);
            var projected = root.TryGetValue("geometries", out var list) ? list as IEnumerable : null;
            int i = 0;
            if (projected != null)
                foreach (var item in projected)
                {
                    var geometry = GeometryJson.Read(item as IDictionary<string, object>);
                    if (geometry != null)
                        geometry.SpatialReference = outSpatialReference;
                    var graphic = new Graphic { Geometry = geometry };
                    if (i < graphics.Count)
                        foreach (var pair in graphics[i].Attributes)
                            graphic.Attributes[pair.Key] = pair.Value;
                    result.Add(graphic);
                    i++;
                }
            return result;
        }

        static Dictionary<string, object> WithoutReference(Dictionary<string, object> json)
        {
            json.Remove("spatialReference");
            return json;
        }
    }
}
