/*
 * Data contract describing one layer offered to the map through a widget connection. It carries an
 * identifier, display name, field schema, row data, the names of the X, Y and shape columns, and
 * the layer's spatial reference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.Core;
using System.Collections.ObjectModel;
namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    [DataContract]
    public class MapWebPartConsumerConnectionLayerInfo
    {
        #region Json serialization members

        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string LayerDisplayName { get; set; }
        [DataMember]
        public Collection<ESRI.ArcGIS.Mapping.Core.FieldInfo> Fields { get; set; }
        /// <summary>
        /// Each row is a dictionary of column name to value. The sequence is enumerated when the
        /// object is serialized.
        /// </summary>
        [DataMember]
        public IEnumerable<Dictionary<String, Object>> Data { get; set; }
        [DataMember]
        public string XColumnName { get; set; }
        [DataMember]
        public string YColumnName { get; set; }
        [DataMember]
        public string ShapeColumnName { get; set; }
        [DataMember]
        public SpatialReference LayerSpatialReference { get; set; }

        #endregion
    }
}
