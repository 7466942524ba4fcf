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
    }
}
