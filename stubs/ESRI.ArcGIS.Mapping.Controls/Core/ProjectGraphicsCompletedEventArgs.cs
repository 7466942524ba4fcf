// Stand-in for the mapping framework: graphics projected by the geometry service, with the caller's state.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;
    using ESRI.ArcGIS.Client;

    public class ProjectGraphicsCompletedEventArgs : EventArgs
    {
        public IList<Graphic> Graphics { get; set; }

        public object UserState { get; set; }
    }
}
