using System;
using System.Web.UI;
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// Wrapper control to keep track related info of controls as well as validation presentation.
    /// </summary>
    [DataContract]
    public class FormUIElement
    {
        /// <summary>
        /// Client ID of the hosted control.
        /// </summary>
        [DataMember]
        public string ClientID { get; set; }

        /// <summary>
        /// Field name of the hosted control.
        /// </summary>
        [DataMember]
        public string FieldName { get; set; }

        /// <summary>
        /// Type of the control.
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// The hosted control.
        /// </summary>
        public Control ControlRef { get; set; }
               
    }
}
