// Stand-in for the mapping framework's "select all" command: selects every feature of the selected graphics layer and
// tells the view the selection changed.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Linq;
    using ESRI.ArcGIS.Client;

    public class SelectAllCommand : SelectedLayerCommand
    {
        public override bool CanExecute(object parameter)
        {
            return SelectedGraphicsLayer != null;
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            var added = SelectedGraphicsLayer.Graphics.Where(g => !g.Selected).ToList();
            foreach (Graphic graphic in added)
                graphic.Select();
            OnSelectionChanged(new Graphic[0], added);
        }
    }
}
