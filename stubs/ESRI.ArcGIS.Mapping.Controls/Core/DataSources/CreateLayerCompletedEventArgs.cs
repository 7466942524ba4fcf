// Stand-in for the mapping framework: the layer a data source created, with its geometry type and the caller's state.
namespace ESRI.ArcGIS.Mapping.Core.DataSources
{
    using System;
    using ESRI.ArcGIS.Client;

    public class CreateLayerCompletedEventArgs : EventArgs
    {
        public Layer Layer { get; set; }

        public GeometryType GeometryType { get; set; }

        public object UserState { get; set; }
    }
}
