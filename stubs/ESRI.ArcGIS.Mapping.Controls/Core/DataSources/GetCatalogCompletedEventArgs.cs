// Stand-in for the mapping framework: the resources a data source listed, or a message why there are none.
namespace ESRI.ArcGIS.Mapping.Core.DataSources
{
    using System;
    using System.Collections.Generic;

    public class GetCatalogCompletedEventArgs : EventArgs
    {
        public IEnumerable<Resource> ChildResources { get; set; }

        public object UserState { get; set; }

        public string Error { get; set; }
    }
}
