// Stand-in for the mapping framework's "clear selection" command: unselects the selected features of the selected
// graphics layer; it can run while there are some.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Linq;
    using ESRI.ArcGIS.Client;

    public class ClearSelectionCommand : SelectedLayerCommand
    {
        public override bool CanExecute(object parameter)
        {
            return SelectedGraphicsLayer != null && SelectedGraphicsLayer.SelectionCount > 0;
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            foreach (Graphic graphic in SelectedGraphicsLayer.SelectedGraphics.ToList())
                graphic.UnSelect();
        }
    }
}
