// Stand-in for the mapping framework's "move layer up" command. Moves the selected layer one place up the map contents
// list, which shows the map's layers in collection order: it is then drawn below the previous layer. A base map layer
// stays where it is, and no layer moves beneath one.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using ESRI.ArcGIS.Client.WebMap;

    public class MoveLayerUpCommand : SelectedLayerCommand
    {
        public override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter) || (bool)View.Instance.SelectedLayer.GetValue(Document.IsBaseMapProperty))
                return false;
            var layers = View.Instance.Map.Layers;
            int index = layers.IndexOf(View.Instance.SelectedLayer);
            return index > 0 && !(bool)layers[index - 1].GetValue(Document.IsBaseMapProperty);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            var layers = View.Instance.Map.Layers;
            int index = layers.IndexOf(View.Instance.SelectedLayer);
            layers.Move(index, index - 1);
        }
    }
}
