/*
 * Decides whether a ribbon command is enabled for the active layer and map, implementing ICommand
 * with its logic in CanExecute. A caller sets Type to choose the rule, plus Layer, GeometryType
 * and Map as context. CanExecute then inspects the layer's kind, renderer, selection, geometry
 * type and position in Map.Layers. It passes symbol and layer-order questions to MapWebPart.Utils
 * and heat map support to HeatMapHelper. Setting Layer moves a PropertyChanged subscription from
 * the old layer to the new one, and a change to the layer's Clusterer property raises
 * CanExecuteChanged so bound UI asks again.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Toolkit.DataSources;
using ESRI.ArcGIS.Client.WebMap;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Client.Geometry;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// A base command implementation.
    /// </summary>
    internal class GenericCommand : ICommand
    {
        /// <summary>
        /// Backing field.
        /// </summary>
        public Layer _layer;

        /// <summary>
        /// Type.
        /// </summary>
        public RibbonCommandType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets active layer.
        /// </summary>
        public Layer Layer
        {
            get
            {
                return _layer;
            }

            set
            {
                // The equality check stops a repeat assignment of the same layer from adding a
                // second handler, which would raise CanExecuteChanged twice for one change.
                if (_layer != value)
                {
                    // Detaching from the outgoing layer first means it no longer raises
                    // CanExecuteChanged for this command once replaced; a null old or new value is
                    // skipped inside SubscribeToPropertyChanged.
                    SubscribeToPropertyChanged(_layer, false);
                    _layer = value;
                    SubscribeToPropertyChanged(_layer, true);
                }
            }
        }

        /// <summary>
        /// Gets geometry type.
        /// </summary>
        public GeometryType GeometryType
        {
            // GeometryType is set on its own and is not read from Layer, so the Point, Polyline
            // and Polygon rules rely on the caller keeping it in step with the layer.
            get;
            set;
        }

        /// <summary>
        /// Gets the map.
        /// </summary>
        public Map Map
        {
            get;
            set;
        }

        /// <summary>
        /// Determines whether can execute command.
        /// </summary>
        /// <param name="parameter">Command parameters</param>
        /// <returns>true, if can execute, otherwise, false</returns>
        bool ICommand.CanExecute(object parameter)
        {
            // The cast yields null for a null Layer or a non-graphics layer, so every renderer and
            // selection rule below returns false instead of throwing.
            GraphicsLayer graphicsLayer = Layer as GraphicsLayer;

            // Each RibbonCommandType maps to one enablement rule; any value not listed falls to
            // the default and is enabled.
            switch (Type)
            {
                case RibbonCommandType.Global:
                    return true;
                case RibbonCommandType.Layer:
                    return (Layer != null);
                case RibbonCommandType.GraphicsLayer:
                    return (Layer is GraphicsLayer);
                case RibbonCommandType.PointLayer:
                    return (GeometryType == GeometryType.Point);
                case RibbonCommandType.PolylineLayer:
                    return (GeometryType == GeometryType.Polyline);
                case RibbonCommandType.PolygonLayer:
                    return (GeometryType == GeometryType.Polygon);
                case RibbonCommandType.SimpleRenderer:
                    return (graphicsLayer != null && graphicsLayer.Renderer is SimpleRenderer);
                case RibbonCommandType.ClassBreaksOrUniqueValueRenderer:
                    return (graphicsLayer != null && (graphicsLayer.Renderer is UniqueValueRenderer || graphicsLayer.Renderer is ClassBreaksRenderer));
                case RibbonCommandType.Selection:
                    return graphicsLayer != null && graphicsLayer.SelectedGraphics.Count() > 0;
                case RibbonCommandType.HeatMapOrClassBreaksOrUniqueValueRenderer:
                    // Because && binds tighter than ||, a HeatMapLayer enables this although it is
                    // not a graphics layer. For example, a graphics layer with a SimpleRenderer
                    // gives false, while a HeatMapLayer gives true.
                    return (graphicsLayer != null && (graphicsLayer.Renderer is UniqueValueRenderer || graphicsLayer.Renderer is ClassBreaksRenderer) || Layer is HeatMapLayer);
                case RibbonCommandType.HeatMapLayer:
                    return Layer is HeatMapLayer;
                case RibbonCommandType.CanAddHeatMap:
                    return HeatMapHelper.SupportsLayer(Layer);
                case RibbonCommandType.Clusterer:
                    return (graphicsLayer != null && graphicsLayer.Clusterer != null);
                case RibbonCommandType.CanChangeFillColor:
                case RibbonCommandType.CanChangeBorderColor:
                    if (graphicsLayer != null)
                    {
                        if (!(graphicsLayer.Renderer is UniqueValueRenderer) && !(graphicsLayer.Renderer is ClassBreaksRenderer))
                        {
                            bool hasOutline;
                            bool hasFill;

                            // One helper call reports both outline and fill support; the Type
                            // checks below pick which flag counts, and a class breaks or unique
                            // value renderer skips the call, so both rules return false.
                            MapWebPart.Utils.DoesDefaultSymbolForLayerSupportColorChange(graphicsLayer, out hasOutline, out hasFill);

                            if (Type == RibbonCommandType.CanChangeFillColor)
                            {
                                if (hasFill)
                                    return true;
                            }

                            if (Type == RibbonCommandType.CanChangeBorderColor)
                            {
                                if (hasOutline)
                                    return true;
                            }
                        }
                    }
                    return false;
                case RibbonCommandType.CanChangeMarkerSymbol:
                    return graphicsLayer != null
                        && !(graphicsLayer.Renderer is UniqueValueRenderer) && !(graphicsLayer.Renderer is ClassBreaksRenderer)
                        && (GeometryType == GeometryType.Point);
                case RibbonCommandType.CanChangeBorderWidth:
                    return graphicsLayer != null
                        && !(graphicsLayer.Renderer is UniqueValueRenderer) && !(graphicsLayer.Renderer is ClassBreaksRenderer)
                        && MapWebPart.Utils.DefaultSymbolForLayerSupportsBorderWidthChange(graphicsLayer);
                case RibbonCommandType.CanMoveLayerDown:
                // Map must be set whenever Layer is non-null here, because Map.Layers is passed to
                // the helper that computes both move flags.
                case RibbonCommandType.CanMoveLayerUp:
                    if (Layer != null)
                    {
                        bool canMoveUp = false;
                        bool canMoveDown = false;

                        MapWebPart.Utils.LayerMoveUpDownEnabled(Layer, Map.Layers, out canMoveUp, out canMoveDown);

                        if (Type == RibbonCommandType.CanMoveLayerDown)
                        {
                            if (canMoveDown)
                                return true;
                        }

                        if (Type == RibbonCommandType.CanMoveLayerUp)
                        {
                            if (canMoveUp)
                                return true;
                        }
                    }
                    return false;
                case RibbonCommandType.CanDeleteLayer:
                    // Base map layers are marked through the Document.IsBaseMapProperty attached
                    // value; a null Layer counts as deletable.
                    if (Layer != null && (bool)Layer.GetValue(Document.IsBaseMapProperty))
                    {
                        return false;
                    }
                    return true;
                case RibbonCommandType.FeatureLayer:
                    return Layer is FeatureLayer;
                case RibbonCommandType.SupportsAutoUpdateCommand:
                    return IsAutoUpdateLayer(Layer);
                case RibbonCommandType.ConfiguredForAutoUpdateCommand:
                    // Supporting auto update is not enough: the layer must also carry an interval
                    // above zero, so an interval of 0.0 leaves this disabled.
                    return IsAutoUpdateLayer(Layer) && Layer.GetAutoUpdateInterval() > 0.0;
                case RibbonCommandType.SupportsFeatureRetrievalCommand:
                    return Layer is FeatureLayer;
                case RibbonCommandType.ConfiguredForFeatureRetrievalCommand:
                    var featureLayer = Layer as FeatureLayer;
                    // Only OnDemand mode counts as configured; any other query mode returns false.
                    return featureLayer != null && featureLayer.Mode == FeatureLayer.QueryMode.OnDemand;
                case RibbonCommandType.SelectionOnPointGraphic:
                    // Only the first selected graphic is inspected, so a selection whose first
                    // item is a point enables this even if later items are lines or polygons.
                    return (graphicsLayer != null && graphicsLayer.SelectedGraphics.Count() > 0
                        && (graphicsLayer.SelectedGraphics.ElementAtOrDefault(0) != null) 
                        && (graphicsLayer.SelectedGraphics.ElementAtOrDefault(0).Geometry as MapPoint != null));
                case RibbonCommandType.CanViewAttachments:
                    FeatureLayer flayer = Layer as FeatureLayer;

                    // Exactly one selected feature is required, so a selection of zero or two
                    // graphics disables viewing attachments.
                    if (flayer != null && flayer.LayerInfo != null && flayer.LayerInfo.HasAttachments
                        && flayer.SelectedGraphics != null && flayer.SelectedGraphics.Count() == 1)
                    {
                        return true;
                    }
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a layer supports auto update or not
        /// </summary>
        /// <param name="layer">The layer</param>
        /// <returns>Whether the layer supports auto update or not</returns>
        public static bool IsAutoUpdateLayer(Layer layer)
        {
            // A layer qualifies by being a FeatureLayer or ArcGISDynamicMapServiceLayer, or by
            // implementing ICustomGraphicsLayer.
            return layer != null &&
                (layer is FeatureLayer || layer is ArcGISDynamicMapServiceLayer || layer is ICustomGraphicsLayer);
        }

        /// <summary>
        /// Event raised when a command execute changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Invokes the event.
        /// </summary>
        /// <param name="e">Param to pass with the event</param>
        protected virtual void OnCanExecuteChanged(EventArgs e)
        {
            // With no subscribers the event field is null, so the check avoids a
            // NullReferenceException.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, e);
            }
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">Command parameters</param>
        public void Execute(object parameter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Subscribes or unsubscribes to Property Changed events
        /// </summary>
        /// <param name="layer">The layer to subscribe to for events</param>
        /// <param name="subscribe">True if should subscribe, false if should unsubscribe</param>
        private void SubscribeToPropertyChanged(Layer layer, bool subscribe)
        {
            // Null is ignored so the Layer setter can pass an absent old or new layer without its
            // own check.
            if (layer == null) return;

            if (subscribe)
            {
                layer.PropertyChanged += new PropertyChangedEventHandler(Layer_PropertyChanged);
            }
            else
            {
                // Removal works with a fresh delegate because delegates compare equal by target
                // and method, matching the one added above.
                layer.PropertyChanged -= new PropertyChangedEventHandler(Layer_PropertyChanged);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Layer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Layer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                // Only a Clusterer change leads to a new query here, so other layer property
                // changes do not update enablement through this handler; the event arguments
                // passed on are null.
                if (e.PropertyName == "Clusterer")
                {
                    OnCanExecuteChanged(null);
                }
            }
        }
    }
}
