// Stand-in for the mapping framework: what its tool commands share whose action runs in the view (a renderer, not
// rebuilt): the command can run unless a derived command says otherwise, and its action does nothing here.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public abstract class ViewActionCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual void Execute(object parameter)
        {
        }
    }
}
