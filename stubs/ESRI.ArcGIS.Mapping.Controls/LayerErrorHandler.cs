// Stand-in for the mapping framework: turns an unhandled error raised by a map layer into a message for the user
// ("Layer <layer type>: <message>"); errors from elsewhere give null.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using ESRI.ArcGIS.Client;

    public static class LayerErrorHandler
    {
        public static string HandleIfLayerError(Exception exception)
        {
            if (exception == null || exception.TargetSite == null || exception.TargetSite.DeclaringType == null
                || !typeof(Layer).IsAssignableFrom(exception.TargetSite.DeclaringType))
                return null;
            return string.Format("Layer {0}: {1}", exception.TargetSite.DeclaringType.Name, exception.Message);
        }
    }
}
