// Tests of the SharePoint graphics layers' geometry: rows of a web part connection become graphics from X/Y or Shape columns.
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using Xunit;

namespace Tests.ClientCore
{
    /// <summary>
    /// Each case fills Data with rows of column values and calls Initialize. The graphics are then
    /// read straight away with no wait.
    /// </summary>
    public class SharePointGraphicsLayerTests
    {
        [Fact]
        public void CoordinateRowsBecomePointsAndRowsWithoutCoordinatesAreSkipped()
        {
            // Coordinates are given both as strings and as numbers. The rows cover every way a row
            // is dropped: an empty X, an X of "0", and a Y of 0.
            var layer = new MapWebPartConnectionLayer
            {
                XColumnName = "ShapeX",
                YColumnName = "ShapeY",
                LayerSpatialReference = new SpatialReference(4326),
                Data = new List<Dictionary<string, object>>
                {
                    new Dictionary<string, object> { { "Title", "Redlands" }, { "ShapeX", "-117.19" }, { "ShapeY", 34.05 } },
                    new Dictionary<string, object> { { "Title", "No location" }, { "ShapeX", "" }, { "ShapeY", "3" } },
                    new Dictionary<string, object> { { "Title", "Greenwich" }, { "ShapeX", "0" }, { "ShapeY", "51.48" } },
                    new Dictionary<string, object> { { "Title", "Quito" }, { "ShapeX", -78.5 }, { "ShapeY", 0 } },
                }
            };

            // Graphics are built during this call, since they are read right after it.
            layer.Initialize();

            // An x or y of 0 counts as no location.
            Assert.Equal(new[] { "Redlands" }, layer.Graphics.Select(g => (string)g.Attributes["Title"]).ToArray());
            // The X value came in as the string "-117.19" and is read back as the double -117.19.
            var point = (MapPoint)layer.Graphics[0].Geometry;
            Assert.Equal(-117.19, point.X);
            Assert.Equal(34.05, point.Y);
            // A point built from X/Y columns takes the layer's LayerSpatialReference, 4326.
            Assert.Equal(4326, point.SpatialReference.WKID);
        }

        [Fact]
        public void ShapeRowsKeepTheFirstRowsGeometryTypeAndTheirOwnSpatialReference()
        {
            // Of the four rows, the first sets the geometry type to point and carries wkid 32633.
            // The second has no spatial reference, so it falls back to the layer's 4326. The third
            // is a polygon and is dropped because it does not match point. The fourth has a null
            // shape and is skipped.
            var layer = new MapWebPartConnectionLayer
            {
                ShapeColumnName = "Shape",
                LayerSpatialReference = new SpatialReference(4326),
                Data = new List<Dictionary<string, object>>
                {
                    new Dictionary<string, object> { { "Shape", "{\"x\":500000,\"y\":4649776,\"spatialReference\":{\"wkid\":32633}}" } },
                    new Dictionary<string, object> { { "Shape", "{\"x\":2.35,\"y\":48.85}" } },
                    new Dictionary<string, object> { { "Shape", "{\"rings\":[[[0,0],[0,1],[1,1],[0,0]]]}" } },
                    new Dictionary<string, object> { { "Shape", null } },
                }
            };

            layer.Initialize();

            // That leaves 2 graphics: the two points.
            Assert.Equal(2, layer.Graphics.Count);
            Assert.All(layer.Graphics, g => Assert.IsType<MapPoint>(g.Geometry));
            // Sorting before comparing means the order of the graphics is not part of the check.
            Assert.Equal(new[] { 32633, 4326 }, layer.Graphics.Select(g => g.Geometry.SpatialReference.WKID).OrderByDescending(w => w).ToArray());
        }

        [Fact]
        public void RowsWithoutShapesStillCompleteTheUpdate()
        {
            // There is no LayerSpatialReference and no row with a geometry.
            var layer = new MapWebPartConnectionLayer
            {
                ShapeColumnName = "Shape",
                Data = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "Shape", null } } }
            };
            bool completed = false;
            layer.UpdateCompleted += (s, e) => completed = true;

            layer.Initialize();

            Assert.Empty(layer.Graphics);
            // UpdateCompleted is raised during Initialize even when no graphics result.
            Assert.True(completed);
        }
    }
}
