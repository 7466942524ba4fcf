// Stand-in for the mapping framework's "zoom to selection" command: shows the extent of the selected features of the
// selected graphics layer; it can run while there are some.
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class ZoomToSelectionCommand : SelectedLayerCommand
    {
        public override bool CanExecute(object parameter)
        {
            return SelectedGraphicsLayer != null && SelectedGraphicsLayer.SelectionCount > 0;
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            ZoomToGraphics(SelectedGraphicsLayer.SelectedGraphics);
        }
    }
}
