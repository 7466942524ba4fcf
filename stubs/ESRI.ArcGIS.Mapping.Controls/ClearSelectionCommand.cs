// Stand-in for the mapping framework's "clear selection" command: unselects the selected features of the selected
// graphics layer and tells the view the selection changed; it can run while there are some.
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
            var removed = SelectedGraphicsLayer.SelectedGraphics.ToList();
            foreach (Graphic graphic in removed)
                graphic.UnSelect();
            OnSelectionChanged(removed, new Graphic[0]);
        }
    }
}
