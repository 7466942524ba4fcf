// Stand-in for the mapping framework: the renderer type and attribute field a layer's renderer was changed to.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using ESRI.ArcGIS.Mapping.Core;

    public class LayerRendererChangedEventArgs : EventArgs
    {
        public string RendererType { get; set; }

        public FieldInfo RendererAttributeField { get; set; }
    }
}
