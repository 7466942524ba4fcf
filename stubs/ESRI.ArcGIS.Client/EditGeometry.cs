// Stand-in for the mapping client API's geometry editor: edits the geometry of one graphic at a time on a map. The
// dragging itself is the renderer's part (not rebuilt); the stand-in keeps the graphic being edited and reports the
// end of a drag (DragEnd) with the graphic's geometry through GeometryEdit.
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

        public Graphic EditedGraphic { get; private set; }

        public event EventHandler<GeometryEditEventArgs> GeometryEdit;

        public void StartEdit(Graphic graphic)
        {
            if (IsEnabled)
                EditedGraphic = graphic;
        }

        public void StopEdit()
        {
            EditedGraphic = null;
        }

        /// <summary>
        /// Ends a drag of the edited graphic: raises GeometryEdit with DragEnd and the graphic's geometry.
        /// </summary>
        public void EndDrag()
        {
            var handler = GeometryEdit;
            if (EditedGraphic != null && handler != null)
                handler(this, new GeometryEditEventArgs { Action = Action.DragEnd, Graphic = EditedGraphic, Geometry = EditedGraphic.Geometry });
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
