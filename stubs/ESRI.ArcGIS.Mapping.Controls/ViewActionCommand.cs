// Stand-in for the mapping framework: what its tool commands share whose action runs in the view (a renderer, not
// rebuilt): the command can always run, and the stand-in counts how often it ran.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public abstract class ViewActionCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            ExecutedCount++;
        }

        public int ExecutedCount { get; private set; }
    }
}
