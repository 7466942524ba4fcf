// Stand-in for the mapping framework's "move layer up" command. Moves the selected layer one place up in the view's map (drawn above the next layer).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class MoveLayerUpCommand : SelectedLayerCommand
    {
        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            var layers = View.Instance.Map.Layers;
            int index = layers.IndexOf(View.Instance.SelectedLayer);
            if (index >= 0 && index < layers.Count - 1)
                layers.Move(index, index + 1);
        }
    }
}
