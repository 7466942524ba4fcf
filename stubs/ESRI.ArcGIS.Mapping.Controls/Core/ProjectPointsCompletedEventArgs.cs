// Stand-in for the mapping framework: points projected by the geometry service, with the caller's state.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using ESRI.ArcGIS.Client.Geometry;

    public class ProjectPointsCompletedEventArgs : EventArgs
    {
        public PointCollection Points { get; set; }

        public object UserState { get; set; }
    }
}
