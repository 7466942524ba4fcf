// Stand-in for the mapping client API: the graphics of a graphics layer (an observable list).
namespace ESRI.ArcGIS.Client
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class GraphicCollection : ObservableCollection<Graphic>
    {
        public GraphicCollection() { }

        public GraphicCollection(IEnumerable<Graphic> graphics) : base(graphics) { }
    }
}
