// Stand-in for the mapping framework's "find nearby" command (buffers the selected features and searches a layer within it). The action runs in the view (a renderer, not rebuilt): the stand-in counts how often it ran.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public class FindNearbyCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return View.Instance != null && View.Instance.SelectedLayer != null;
        }

        public void Execute(object parameter)
        {
            ExecutedCount++;
        }

        public int ExecutedCount { get; private set; }
    }
}
