/*
 * Serializable option flag saying whether a workflow starts automatically on update.
 */
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    [DataContract]
    public class WorkflowOptions
    {
        [DataMember]
        public bool AutoStartOnUpdate { get; set; }
    }
}
