// Stand-in for the mapping framework's "colour scheme options" command: opens the renderer options of the selected
// layer (a dialog drawn by the renderer, not rebuilt), which reports renderer changes made there through the events;
// NotifyOfRendererModified tells the open dialog that the renderer was changed elsewhere.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public class ConfigureLayerRendererCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public event EventHandler<LayerRendererChangedEventArgs> LayerRendererChanged;

        public event EventHandler<LayerRendererChangedEventArgs> LayerRendererAttributeChanged;

        public bool CanExecute(object parameter)
        {
            return View.Instance != null && View.Instance.SelectedLayer is ESRI.ArcGIS.Client.GraphicsLayer;
        }

        public void Execute(object parameter)
        {
        }

        public void NotifyOfRendererModified()
        {
        }
    }
}
