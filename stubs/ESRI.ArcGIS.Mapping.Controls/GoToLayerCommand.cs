// Stand-in for the mapping framework's "zoom to layer" command: shows the extent of the selected layer's features (a
// layer drawn by a service has no features here, and the map stays as it is).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class GoToLayerCommand : SelectedLayerCommand
    {
        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter) || SelectedGraphicsLayer == null)
                return;
            ZoomToGraphics(SelectedGraphicsLayer.Graphics);
        }
    }
}
