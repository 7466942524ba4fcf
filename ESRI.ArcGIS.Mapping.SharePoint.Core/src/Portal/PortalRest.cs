/*
 * Plain data shapes for portal REST exchanges: app credentials with their PermissionsLevel, a
 * paged search result of items with id and owner, and a token with its expiry.
 * JavaScriptSerializer uses the property names as they stand, so the JSON keys are these
 * lower-case names.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Portal
{
    public class AppDetails
    {
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string owner { get; set; }
        public PermissionsLevel credentialType { get; set; }
        public bool noSecret { get; set; }
        public bool autoSignGuest { get; set; }
    }
    public class PortalSearch
    {
        public int total { get; set; }
        public int start { get; set; }
        public int num { get; set; }
        public List<PortalItem> results { get; set; }
    }

    public class PortalItem
    {
        public string id { get; set; }
        public string owner { get; set; }

    }

    public class TokenInfo
    {
        public string token { get; set; }
        public double expires { get; set; }

        /// <summary>
        /// Emits both properties as JSON, for example {"token":"abc","expires":60}.
        /// </summary>
        public string toJson()
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            return js.Serialize(this);
        }

    }

    
}
