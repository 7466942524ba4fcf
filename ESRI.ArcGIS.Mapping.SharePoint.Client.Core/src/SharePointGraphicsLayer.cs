/*
 * Builds map graphics from attribute rows, each a dictionary of column values, by reading a point
 * from an X/Y column pair or a geometry from a shape column, then adds them to the layer's
 * Graphics. CreateGraphicsFromItems makes one graphic per row that yields a geometry, copies every
 * column into its attributes and passes the batch to OnGraphicsCreated. When a shape column is
 * named, graphics are grouped by spatial reference WKID; groups matching the map are added at
 * once, others are sent for projection, and completion runs when the last group is done.
 * GeometryTypeInShapeColumn is shared state: Auto is replaced by the type of the first point,
 * polyline or polygon built.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;

    public abstract partial class SharePointGraphicsLayer : CustomGraphicsLayer
    {
        public string XColumnName
        {
            get;
            set;
        }

        public string YColumnName
        {
            get;
            set;
        }

        public string ShapeColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// Restricts which geometry a row may yield; while it is Point or Auto, coordinates take
        /// priority over the shape column. Once CreateGraphicsFromItems switches it away from Auto,
        /// later rows and later calls are held to that type.
        /// </summary>
        public GeometryType GeometryTypeInShapeColumn
        {
            get;
            set;
        }

        /// <summary>
        /// Called when items are available to populate the layer with.
        /// Other layers can override this method and have further control
        /// over how the graphics are created. The base implementation tries
        /// to create a location based on the XColumnName, YColumnName, and/or
        /// the ShapeColumnName and optionally adds them to the
        /// Graphics collection of the layer.
        /// </summary>
        /// <param name="items">The items to create graphics from.</param>
        /// <param name="clearGraphics">Whether to clear the graphics before adding the new ones.</param>
        /// <param name="onGraphicsAddComplete">The action to execute after the graphics have been added.</param>
        protected virtual void CreateGraphicsFromItems(
            IEnumerable<Dictionary<string, object>> items,
            bool clearGraphics,
            EventHandler onGraphicsAddComplete)
        {
            if (items == null)
            {
                return;
            }

            // Nothing is built unless both coordinate columns or a shape column are named.
            if (string.IsNullOrEmpty(XColumnName) || string.IsNullOrEmpty(YColumnName))
            {
                if (string.IsNullOrEmpty(ShapeColumnName))
                {
                    return;
                }
            }

            // Any exception while building or adding graphics is swallowed; the completion
            // callback is still invoked, and a failure before OnGraphicsCreated means none of the
            // batch is added.
            try
            {
                var graphics = new ESRI.ArcGIS.Client.GraphicCollection();

                // Create map graphics for any matching records
                foreach (var result in items)
                {
                    if (result == null)
                        continue;

                    // The layer's spatial reference, or SPConstants.GCSSpatialReference when it is
                    // null, is passed as the reference for geometries lacking one; coordinate
                    // points always receive it.
                    var geometry = CreateGeometry(
                        result,
                        XColumnName,
                        YColumnName,
                        ShapeColumnName,
                        LayerSpatialReference ?? SPConstants.GCSSpatialReference,
                        GeometryTypeInShapeColumn);

                    // A row without a usable geometry is skipped instead of ending the batch.
                    if (geometry == null)
                        continue;

                    // Only the first recognized geometry sets the type; a geometry of any other
                    // kind leaves it at Auto.
                    if (GeometryTypeInShapeColumn == GeometryType.Auto)
                    {
                        if (geometry is ESRI.ArcGIS.Client.Geometry.MapPoint)
                        {
                            GeometryTypeInShapeColumn = GeometryType.Point;
                        }
                        else if (geometry is ESRI.ArcGIS.Client.Geometry.Polyline)
                        {
                            GeometryTypeInShapeColumn = GeometryType.Polyline;
                        }
                        else if (geometry is ESRI.ArcGIS.Client.Geometry.Polygon)
                        {
                            GeometryTypeInShapeColumn = GeometryType.Polygon;
                        }
                    }

                    var graphic = new ESRI.ArcGIS.Client.Graphic()
                    {
                        Geometry = geometry
                    };

                    // Every column, including those used for the geometry, is copied into the
                    // graphic's attributes.
                    foreach (var attr in result)
                    {
                        graphic.Attributes.Add(attr.Key, attr.Value);
                    }
                    graphics.Add(graphic);
                }

                OnGraphicsCreated(graphics, clearGraphics, onGraphicsAddComplete);
            }
            catch (Exception)
            {
                if (onGraphicsAddComplete != null)
                {
                    onGraphicsAddComplete(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Without a shape column the base class handles the batch. Otherwise graphics are grouped
        /// by WKID and processGroups counts down once per group, so GraphicsGroupProcessed runs
        /// completion when the count reaches zero.
        /// </summary>
        protected override void OnGraphicsCreated(ESRI.ArcGIS.Client.GraphicCollection graphics, bool clearGraphics, EventHandler onGraphicsAddComplete)
        {
            if (ShapeColumnName == null)
            {
                // Just use the graphics collection being set
                base.OnGraphicsCreated(graphics, clearGraphics, onGraphicsAddComplete);
                return;
            }
            

            // Group the graphics by their SpatialReference WKID
            var graphicsBySpatialReferenceWKID = graphics.GroupBy(p => p.Geometry.SpatialReference.WKID).ToList();

            // Start over with a new graphics collection if necessary
            if (clearGraphics)
            {
                // Clearing replaces the collection instead of emptying it, and happens before any
                // group is added.
                Graphics = new ESRI.ArcGIS.Client.GraphicCollection();
            }


            GeometryServiceOperationHelper projectionHelper = null;
            

            // Count the groups that remain to be processed
            int processGroups = graphicsBySpatialReferenceWKID.Count;
            // An empty batch still completes at once, raising the update event and the callback.
            if (processGroups == 0)
            {
                GraphicsGroupProcessed(onGraphicsAddComplete, processGroups);
                return;
            }

            // For all graphics for which we project, the projection handler should do the following for consistency with the base class method
            
            EventHandler<ProjectGraphicsCompletedEventArgs> graphicsHandler = new EventHandler<ProjectGraphicsCompletedEventArgs>((s, e) =>
            {
                foreach (var g in e.Graphics)
                {
                    Graphics.Add(g);
                }


                GraphicsGroupProcessed(onGraphicsAddComplete, --processGroups);
            });

            // Add the graphics of each group, projecting them where necessary
            foreach (var graphicsGroup in graphicsBySpatialReferenceWKID)
            {
                // A group needs no projection when the map's spatial reference is unknown or its
                // WKID already matches.
                if (MapSpatialReference == null || graphicsGroup.Key == MapSpatialReference.WKID)
                {
                    foreach (ESRI.ArcGIS.Client.Graphic g in graphicsGroup)
                    {
                        Graphics.Add(g);
                    }

                    // While a projection is still pending the count stays above zero, so only the
                    // last group to finish triggers completion.
                    GraphicsGroupProcessed(onGraphicsAddComplete, --processGroups);

                    continue;
                }

                // One helper, created on first need, serves every group that needs projection, and
                // all its results go to graphicsHandler.
                if (projectionHelper == null)
                {
                    // Create a helper that eventually will project the graphics using the geometry service
                    projectionHelper = GetProjectionHelper(graphicsHandler, null);
                }

                if (projectionHelper != null)
                {
                    // Call the helper to project the current group
                    projectionHelper.ProjectGraphics(graphicsGroup.ToList(), MapSpatialReference, null);
                }
                else
                {
                    // Without a helper the group's graphics are not added, but it is still counted
                    // so completion is reached.
                    GraphicsGroupProcessed(onGraphicsAddComplete, --processGroups);
                }
            }
        }

        /// <summary>
        /// Acts only when the remaining count passed in is zero: raises the update-completed event,
        /// refreshes the cursor, then calls the callback.
        /// </summary>
        private void GraphicsGroupProcessed(EventHandler onGraphicsAddComplete, int processGroups)
        {
            if (processGroups == 0)
            {
                OnUpdateCompleted(EventArgs.Empty);

                // Update the graphics layer cursor
                UpdateCursorForRenderer();

                if (onGraphicsAddComplete != null)
                {
                    onGraphicsAddComplete(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Coordinates are used when both X and Y column names are set and the restriction is Point
        /// or Auto; otherwise any non-null shape column name is tried; otherwise the result is
        /// null.
        /// </summary>
        internal static ESRI.ArcGIS.Client.Geometry.Geometry CreateGeometry(
            Dictionary<string, object> result,
            string xFieldName,
            string yFieldName,
            string shapeFieldName,
            ESRI.ArcGIS.Client.Geometry.SpatialReference spatialReferenceToApplyToGeometriesWithoutSpatialReference,
            GeometryType restrictToGeometryType)
        {
            if (!string.IsNullOrEmpty(xFieldName) && !string.IsNullOrEmpty(yFieldName) && 
                (restrictToGeometryType == GeometryType.Point || restrictToGeometryType == GeometryType.Auto))
            {
                return CreateFromCoordinates(result,
                    xFieldName,
                    yFieldName, 
                    spatialReferenceToApplyToGeometriesWithoutSpatialReference);
            }
            if (shapeFieldName != null)
            {
                return CreateFromShapeColumn(result, 
                                             shapeFieldName, 
                                             spatialReferenceToApplyToGeometriesWithoutSpatialReference,
                                             restrictToGeometryType);
            }
            return null;
        }

        /// <summary>
        /// Each value's string form is parsed with any number style in the current culture. A
        /// missing, null or unparsable value leaves the coordinate at 0, and a 0 coordinate rejects
        /// the row, so x=0, y=51.5 returns null just like a missing x.
        /// </summary>
        private static ESRI.ArcGIS.Client.Geometry.Geometry CreateFromCoordinates(Dictionary<string, object> result,
            string xFieldName,
            string yFieldName,
            ESRI.ArcGIS.Client.Geometry.SpatialReference spatialReference)
        {
            double temp;
            double x = 0;
            object xVal;
            if (result.TryGetValue(xFieldName, out xVal) && xVal != null && double.TryParse(xVal.ToString(),
                                                                                            NumberStyles.Any,
                                                                                            CultureHelper.GetCurrentCulture(),
                                                                                            out temp))
            {
                x = temp;
            }
            if (x == 0)
            {
                return null;
            }
            double y = 0;
            object yVal;
            if (result.TryGetValue(yFieldName, out yVal) && yVal != null && double.TryParse(yVal.ToString(),
                                                                                            NumberStyles.Any,
                                                                                            CultureHelper.GetCurrentCulture(), out temp))
            {
                y = temp;
            }
            if (y == 0)
            {
                return null;
            }

            var location = new ESRI.ArcGIS.Client.Geometry.MapPoint(x, y);
            location.SpatialReference = spatialReference;
            return location;
        }
    }
}
