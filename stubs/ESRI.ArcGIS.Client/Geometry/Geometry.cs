// Stand-in for the mapping client API: the base of every geometry (points, polylines, polygons).
namespace ESRI.ArcGIS.Client.Geometry
{
    public abstract class Geometry
    {
        public SpatialReference SpatialReference { get; set; }

        /// <summary>The bounding box of the geometry's points, in its spatial reference.</summary>
        public Envelope Extent
        {
            get { return Envelope.Around(this); }
        }

        /// <summary>The geometry as REST JSON, e.g. {"x":1,"y":2,"spatialReference":{"wkid":4326}}.</summary>
        public string ToJson()
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(GeometryJson.Write(this));
        }

        /// <summary>Reads a point, polyline, polygon or envelope from REST JSON.</summary>
        public static Geometry FromJson(string json)
        {
            return GeometryJson.Read(new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(json) as System.Collections.Generic.IDictionary<string, object>);
        }
    }
}
