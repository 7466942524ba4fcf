// Stand-in for the mapping client API: a feature on the map, its geometry and its attributes (a plain data class).
namespace ESRI.ArcGIS.Client
{
    using System.Collections.Generic;

    public class Graphic
    {
        public ESRI.ArcGIS.Client.Geometry.Geometry Geometry { get; set; }

        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
    
        public bool Selected { get; set; }

        private object mapTip;

        public ESRI.ArcGIS.Client.Symbols.Symbol Symbol { get; set; }

        /// <summary>
        /// The element shown when the mouse rests on the graphic. (WPF-typed members keep untyped fields, so that the type
        /// loads where WPF does not run.)
        /// </summary>
        public System.Windows.FrameworkElement MapTip
        {
            get { return mapTip as System.Windows.FrameworkElement; }
            set { mapTip = value; }
        }

        public void Select()
        {
            Selected = true;
        }

        public void UnSelect()
        {
            Selected = false;
        }

        /// <summary>
        /// Raised by the map (the renderer, not rebuilt) when the left mouse button is released over the graphic; the
        /// stand-in keeps no handlers (no field of a WPF type, so that the type loads where WPF does not run).
        /// </summary>
        public event System.Windows.Input.MouseButtonEventHandler MouseLeftButtonUp
        {
            add { }
            remove { }
        }
}
}
