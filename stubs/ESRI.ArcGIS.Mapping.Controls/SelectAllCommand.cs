// Stand-in for the mapping framework's "select all" command: selects every feature of the selected graphics layer.
namespace ESRI.ArcGIS.Mapping.Controls
{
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
            foreach (Graphic graphic in SelectedGraphicsLayer.Graphics)
                graphic.Select();
        }
    }
}
