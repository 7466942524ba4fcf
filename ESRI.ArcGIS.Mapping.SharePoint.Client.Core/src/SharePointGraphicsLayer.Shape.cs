/*
 * The Shape column half of SharePointGraphicsLayer: a new layer takes the geometry type of its
 * Shape column from the first geometry read (Auto). A Shape column holds a geometry as JSON text
 * (as the server writes it); this reads it back, gives it the layer's spatial reference when the
 * text names none, and keeps only the geometry type asked for.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Mapping.Core;

    public abstract partial class SharePointGraphicsLayer
    {
        protected SharePointGraphicsLayer()
        {
            GeometryTypeInShapeColumn = GeometryType.Auto;
        }

        private static ESRI.ArcGIS.Client.Geometry.Geometry CreateFromShapeColumn(Dictionary<string, object> result,
            string shapeFieldName,
            SpatialReference spatialReference,
            GeometryType restrictToGeometryType)
        {
            object shapeVal;
            if (!result.TryGetValue(shapeFieldName, out shapeVal) || shapeVal == null)
            {
                return null;
            }

            string json = shapeVal.ToString();
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            ESRI.ArcGIS.Client.Geometry.Geometry geometry;
            try
            {
                geometry = JavaScriptGeometrySerializer.Deserialize(json);
            }
            catch (System.Exception)
            {
                return null;
            }
            if (geometry == null)
            {
                return null;
            }

            if (restrictToGeometryType == GeometryType.Point && !(geometry is MapPoint)
                || restrictToGeometryType == GeometryType.Polyline && !(geometry is Polyline)
                || restrictToGeometryType == GeometryType.Polygon && !(geometry is Polygon))
            {
                return null;
            }

            if (geometry.SpatialReference == null)
            {
                geometry.SpatialReference = spatialReference;
            }
            return geometry;
        }
    }
}
