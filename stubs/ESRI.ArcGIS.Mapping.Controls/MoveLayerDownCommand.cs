// Stand-in for the mapping framework's "move layer down" command. Moves the selected layer one place down the map
// contents list, which shows the map's layers in collection order: it is then drawn above the next layer. A base map
// layer stays where it is.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using ESRI.ArcGIS.Client.WebMap;

    public class MoveLayerDownCommand : SelectedLayerCommand
    {
        public override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter) || (bool)View.Instance.SelectedLayer.GetValue(Document.IsBaseMapProperty))
                return false;
            var layers = View.Instance.Map.Layers;
            int index = layers.IndexOf(View.Instance.SelectedLayer);
            return index >= 0 && index < layers.Count - 1;
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            var layers = View.Instance.Map.Layers;
            int index = layers.IndexOf(View.Instance.SelectedLayer);
            layers.Move(index, index + 1);
        }
    }
}
