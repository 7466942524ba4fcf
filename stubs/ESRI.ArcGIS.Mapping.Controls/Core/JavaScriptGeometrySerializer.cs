// Stand-in for the mapping framework: geometry to and from its REST JSON text.
namespace ESRI.ArcGIS.Mapping.Core
{
    using ESRI.ArcGIS.Client.Geometry;

    public static class JavaScriptGeometrySerializer
    {
        public static string Serialize(Geometry geometry)
        {
            return geometry == null ? null : geometry.ToJson();
        }

        public static Geometry Deserialize(string json)
        {
            return string.IsNullOrEmpty(json) ? null : Geometry.FromJson(json);
        }
    }
}
