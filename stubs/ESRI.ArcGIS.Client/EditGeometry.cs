// Stand-in for the mapping client API's geometry editor: edits the geometry of one graphic at a time on a map. The
// dragging itself is the renderer's part (not rebuilt), which reports the end of a drag (DragEnd) with the graphic's
// geometry through GeometryEdit.
namespace ESRI.ArcGIS.Client
{
    using System;

    public class EditGeometry
    {
        public EditGeometry(Map map)
        {
            Map = map;
        }

        public Map Map { get; private set; }

        public bool IsEnabled { get; set; }

        public event EventHandler<GeometryEditEventArgs> GeometryEdit;

        public void StartEdit(Graphic graphic)
        {
        }

        public void StopEdit()
        {
        }

        public enum Action
        {
            DragEnd,
            EditCompleted
        }

        public class GeometryEditEventArgs : EventArgs
        {
            public Action Action { get; set; }

            public Graphic Graphic { get; set; }

            public ESRI.ArcGIS.Client.Geometry.Geometry Geometry { get; set; }
        }
    }
}
