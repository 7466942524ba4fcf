// Stand-in for the mapping framework's "move layer down" command. Moves the selected layer one place down in the view's map (drawn below the previous layer).
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public class MoveLayerDownCommand : ICommand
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
            var layers = View.Instance.Map.Layers;
            int index = layers.IndexOf(View.Instance.SelectedLayer);
            if (index > 0)
                layers.Move(index, index - 1);
        }
    }
}
