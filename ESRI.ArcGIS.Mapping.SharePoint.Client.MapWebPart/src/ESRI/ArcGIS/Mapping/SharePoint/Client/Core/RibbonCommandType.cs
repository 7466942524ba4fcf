/*
 * The enablement test of a ribbon command: GenericCommand.CanExecute checks the selected layer,
 * its renderer, selection or geometry type by the kind named here.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    internal enum RibbonCommandType
    {
        Global,
        Layer,
        GraphicsLayer,
        PointLayer,
        PolylineLayer,
        PolygonLayer,
        SimpleRenderer,
        ClassBreaksOrUniqueValueRenderer,
        Selection,
        HeatMapOrClassBreaksOrUniqueValueRenderer,
        HeatMapLayer,
        CanAddHeatMap,
        Clusterer,
        CanChangeFillColor,
        CanChangeBorderColor,
        CanChangeMarkerSymbol,
        CanChangeBorderWidth,
        CanMoveLayerDown,
        CanMoveLayerUp,
        CanDeleteLayer,
        FeatureLayer,
        SupportsAutoUpdateCommand,
        ConfiguredForAutoUpdateCommand,
        SupportsFeatureRetrievalCommand,
        ConfiguredForFeatureRetrievalCommand,
        SelectionOnPointGraphic,
        CanViewAttachments
    }
}
