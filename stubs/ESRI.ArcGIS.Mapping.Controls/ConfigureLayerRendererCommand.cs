// Stand-in for the mapping framework's "colour scheme options" command: opens the renderer options of the selected
// layer (a dialog drawn by the renderer, not rebuilt). It reports renderer changes made there through its events;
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

        public bool IsOpen { get; private set; }

        public int RendererModifiedCount { get; private set; }

        public bool CanExecute(object parameter)
        {
            return View.Instance != null && View.Instance.SelectedLayer is ESRI.ArcGIS.Client.GraphicsLayer;
        }

        public void Execute(object parameter)
        {
            IsOpen = true;
        }

        public void NotifyOfRendererModified()
        {
            RendererModifiedCount++;
        }

        protected void OnLayerRendererChanged(LayerRendererChangedEventArgs e)
        {
            EventHandler<LayerRendererChangedEventArgs> handler = LayerRendererChanged;
            if (handler != null)
                handler(this, e);
        }

        protected void OnLayerRendererAttributeChanged(LayerRendererChangedEventArgs e)
        {
            EventHandler<LayerRendererChangedEventArgs> handler = LayerRendererAttributeChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
