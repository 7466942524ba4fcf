// Stand-in for the mapping framework's "refresh layer" command: reloads the selected layer and raises Completed once the
// layer reports its update. Layers set to poll for updates (LayerExtensions.AutoUpdateInterval) are reloaded the same way.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Mapping.Core;

    public class RefreshLayerCommand : SelectedLayerCommand
    {
        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            Reload(View.Instance.SelectedLayer, () =>
            {
                EventHandler handler = Completed;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            });
        }

        public event EventHandler Completed;

        /// <summary>
        /// Reloads a layer: a feature layer asks its service again; a layer with a data source of its own loads it again;
        /// onReloaded runs once the layer reports its update (at once for a layer that reports none).
        /// </summary>
        internal static void Reload(Layer layer, Action onReloaded)
        {
            FeatureLayer featureLayer = layer as FeatureLayer;
            CustomGraphicsLayer customLayer = layer as CustomGraphicsLayer;
            EventHandler updated = null;
            updated = (o, e) =>
            {
                if (featureLayer != null)
                    featureLayer.UpdateCompleted -= updated;
                if (customLayer != null)
                    customLayer.UpdateCompleted -= updated;
                if (onReloaded != null)
                    onReloaded();
            };
            if (featureLayer != null)
            {
                featureLayer.UpdateCompleted += updated;
                featureLayer.Update();
                return;
            }
            if (customLayer != null)
                customLayer.UpdateCompleted += updated;
            layer.Initialize();
            if (customLayer == null)
                updated(layer, EventArgs.Empty);
        }
    }
}
