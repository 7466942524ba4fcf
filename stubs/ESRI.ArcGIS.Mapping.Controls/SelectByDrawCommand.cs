// Stand-in for the mapping framework's "select by drawing" command (draws a shape on the map and selects the features under it). The action runs in the view (a renderer, not rebuilt): the stand-in counts how often it ran.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public class SelectByDrawCommand : ICommand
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
