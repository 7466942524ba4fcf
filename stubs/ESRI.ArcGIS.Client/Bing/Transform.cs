// Stand-in for the mapping client API's Bing helpers: converts geographic coordinates (WGS84 degrees) to Web Mercator
// metres on the spherical earth (radius 6378137 m, the projection of WKID 102100).
namespace ESRI.ArcGIS.Client.Bing
{
    using System;
    using ESRI.ArcGIS.Client.Geometry;

    public static class Transform
    {
        private const double EarthRadius = 6378137;

        public static MapPoint GeographicToWebMercator(MapPoint point)
        {
            if (point == null)
                return null;
            double latitude = Math.Max(-85.0511287798, Math.Min(85.0511287798, point.Y)) * Math.PI / 180;
            return new MapPoint(
                EarthRadius * point.X * Math.PI / 180,
                EarthRadius * Math.Log(Math.Tan(Math.PI / 4 + latitude / 2)),
                new SpatialReference(102100));
        }
    }
}
