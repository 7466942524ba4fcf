// Stand-in for the mapping framework: a graphics layer whose graphics come from a data source of its own. Created
// graphics in another spatial reference than the map's are projected by the geometry service of the current
// configuration store before they are added. Its spatial references are read from a map document's attributes.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.ObjectModel;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;

    public class CustomGraphicsLayer : GraphicsLayer, ICustomGraphicsLayer
    {
        /// <summary>
        /// The fields of the layer's data, as shown to the user (the layer's LayerExtensions.Fields).
        /// </summary>
        public Collection<FieldInfo> Fields
        {
            get { return this.GetFields(); }
            set { this.SetFields(value); }
        }

        /// <summary>
        /// The spatial reference of the layer's data.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(ESRI.ArcGIS.Mapping.Controls.Design.SpatialReferenceTypeConverter))]
        public SpatialReference LayerSpatialReference { get; set; }

        /// <summary>
        /// The spatial reference of the map the layer is shown in.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(ESRI.ArcGIS.Mapping.Controls.Design.SpatialReferenceTypeConverter))]
        public SpatialReference MapSpatialReference { get; set; }

        /// <summary>
        /// Raised when the layer's graphics were updated.
        /// </summary>
        public event EventHandler UpdateCompleted;

        /// <summary>
        /// A helper that projects through the current configuration store's geometry service and calls the given
        /// handlers; null when no geometry service is known.
        /// </summary>
        public static GeometryServiceOperationHelper GetProjectionHelper(EventHandler<ProjectGraphicsCompletedEventArgs> onGraphicsProjected, EventHandler<ProjectPointsCompletedEventArgs> onPointsProjected)
        {
            ConfigurationStore store = ConfigurationStore.Current;
            if (store == null || string.IsNullOrEmpty(store.GeometryService))
                return null;
            var helper = new GeometryServiceOperationHelper(store.GeometryService);
            if (onGraphicsProjected != null)
                helper.ProjectGraphicsCompleted += onGraphicsProjected;
            if (onPointsProjected != null)
                helper.ProjectPointsCompleted += onPointsProjected;
            return helper;
        }

        /// <summary>
        /// Adds the created graphics (after clearing the layer when asked), projected to the map's spatial reference
        /// when the layer's differs and a geometry service is known; then reports the update and calls onGraphicsAddComplete.
        /// </summary>
        protected virtual void OnGraphicsCreated(GraphicCollection graphics, bool clearGraphics, EventHandler onGraphicsAddComplete)
        {
            if (clearGraphics)
                Graphics = new GraphicCollection();

            EventHandler added = (s, e) =>
            {
                OnUpdateCompleted(EventArgs.Empty);
                UpdateCursorForRenderer();
                if (onGraphicsAddComplete != null)
                    onGraphicsAddComplete(this, EventArgs.Empty);
            };

            GeometryServiceOperationHelper helper = null;
            if (graphics.Count > 0 && MapSpatialReference != null && LayerSpatialReference != null && !LayerSpatialReference.Equals(MapSpatialReference))
            {
                helper = GetProjectionHelper((s, e) =>
                {
                    foreach (Graphic g in e.Graphics)
                        Graphics.Add(g);
                    added(this, EventArgs.Empty);
                }, null);
            }

            if (helper == null)
            {
                foreach (Graphic g in graphics)
                    Graphics.Add(g);
                added(this, EventArgs.Empty);
                return;
            }
            helper.ProjectGraphics(graphics, MapSpatialReference, null);
        }

        protected virtual void OnUpdateCompleted(EventArgs args)
        {
            EventHandler handler = UpdateCompleted;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Sets the cursor the renderer shows over the layer's graphics; the renderer is not rebuilt, so there is none to set.
        /// </summary>
        protected void UpdateCursorForRenderer()
        {
        }
    }
}
