// Stand-in for the mapping client API: a layer of graphics held in memory (drawing them is the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client
{
    public class GraphicsLayer : Layer
    {
        private GraphicCollection graphics = new GraphicCollection();

        public GraphicCollection Graphics
        {
            get { return graphics; }
            set { graphics = value ?? new GraphicCollection(); }
        }

        /// <summary>
        /// Gives each graphic the symbol it is drawn with.
        /// </summary>
        public IRenderer Renderer { get; set; }
    
        private Clusterer clusterer;

        /// <summary>
        /// The graphics whose Selected flag is set.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Graphic> SelectedGraphics
        {
            get { return System.Linq.Enumerable.Where(graphics, g => g.Selected); }
        }

        public int SelectionCount
        {
            get { return System.Linq.Enumerable.Count(SelectedGraphics); }
        }

        /// <summary>
        /// Groups nearby points into clusters when set; a change is announced as "Clusterer".
        /// </summary>
        public Clusterer Clusterer
        {
            get { return clusterer; }
            set
            {
                clusterer = value;
                OnPropertyChanged("Clusterer");
            }
        }

        private object mapTip;

        public delegate void MouseButtonEventHandler(object sender, GraphicMouseButtonEventArgs e);

        /// <summary>
        /// Raised by the map when the left mouse button is pressed over one of the layer's graphics.
        /// </summary>
        public event MouseButtonEventHandler MouseLeftButtonDown;

        /// <summary>
        /// The element shown when the mouse rests on a graphic (kept in an untyped field, so that the type loads where
        /// WPF does not run).
        /// </summary>
        public System.Windows.FrameworkElement MapTip
        {
            get { return mapTip as System.Windows.FrameworkElement; }
            set { mapTip = value; }
        }

        public void ClearGraphics()
        {
            graphics.Clear();
        }
}
}
