// Stand-in for the mapping client API: a mouse button pressed or released over a graphic of a graphics layer.
namespace ESRI.ArcGIS.Client
{
    using System;

    public class GraphicMouseButtonEventArgs : EventArgs
    {
        public Graphic Graphic { get; set; }

        /// <summary>
        /// Set by a handler so that the map does not handle the press itself (for instance by panning).
        /// </summary>
        public bool Handled { get; set; }
    }
}
