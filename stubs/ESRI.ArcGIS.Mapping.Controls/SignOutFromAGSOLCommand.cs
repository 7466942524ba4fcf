// Stand-in for the mapping framework's "sign out from ArcGIS Online" command. The action runs in the view (a renderer, not rebuilt): the stand-in counts how often it ran.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public class SignOutFromAGSOLCommand : ICommand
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
