/*
 * Data contract carrying one serializable Message string.
 */
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    [DataContract]
    public class SoapServiceException
    {
        [DataMember]
        public string Message { get; set; }
    }
}
