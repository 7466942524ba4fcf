// Stand-in for the mapping framework's "move layer down" command. Moves the selected layer one place down in the view's map (drawn below the previous layer).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class MoveLayerDownCommand : SelectedLayerCommand
    {
        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            var layers = View.Instance.Map.Layers;
            int index = layers.IndexOf(View.Instance.SelectedLayer);
            if (index > 0)
                layers.Move(index, index - 1);
        }
    }
}
