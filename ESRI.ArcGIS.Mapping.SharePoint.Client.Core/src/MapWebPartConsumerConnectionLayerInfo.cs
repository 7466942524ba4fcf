/*
 * Carries, with no logic of its own, what a connected map layer is described by: an ID, a display
 * name, a field list, a sequence of data dictionaries, the names of the X, Y and shape columns and
 * a spatial reference. Every member is null until assigned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [DataContract]
    public class MapWebPartConsumerConnectionLayerInfo
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string LayerDisplayName { get; set; }

        [DataMember]
        public Collection<FieldInfo> Fields { get; set; }

        [DataMember]
        public IEnumerable<Dictionary<string, object>> Data { get; set; }

        [DataMember]
        public string XColumnName { get; set; }
        [DataMember]
        public string YColumnName { get; set; }
        [DataMember]
        public string ShapeColumnName { get; set; }
        [DataMember]
        public SpatialReference LayerSpatialReference { get; set; }
    }
}
