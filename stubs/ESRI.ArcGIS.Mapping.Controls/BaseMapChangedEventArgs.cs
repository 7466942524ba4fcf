// Stand-in for the mapping framework: the base map the view changed to.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using ESRI.ArcGIS.Mapping.Core;

    public class BaseMapChangedEventArgs : EventArgs
    {
        public BaseMapInfo BaseMapInfo { get; set; }
    }
}
