// Stand-in for the mapping framework's "remove layer" command. Removes the selected layer from the view's map.
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class DeleteLayerCommand : SelectedLayerCommand
    {
        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            View.Instance.Map.Layers.Remove(View.Instance.SelectedLayer);
        }
    }
}
