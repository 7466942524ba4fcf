// Stand-in for the mapping framework: the server connections a connections provider read.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;

    public class GetConnectionsCompletedEventArgs : EventArgs
    {
        public List<Connection> Connections { get; set; }

        public object UserState { get; set; }
    }
}
