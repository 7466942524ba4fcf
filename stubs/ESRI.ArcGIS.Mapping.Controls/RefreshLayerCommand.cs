// Stand-in for the mapping framework's "refresh layer" command. The layer reloads in the view (a renderer, not rebuilt); Completed is raised once it has.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;

    public class RefreshLayerCommand : SelectedLayerCommand
    {
        public override void Execute(object parameter)
        {
            EventHandler handler = Completed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public event EventHandler Completed;
    }
}
