// Stand-in for the mapping framework's "remove layer" command. Removes the selected layer from the view's map.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public class DeleteLayerCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return View.Instance != null && View.Instance.SelectedLayer != null;
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            View.Instance.Map.Layers.Remove(View.Instance.SelectedLayer);
        }
    }
}
