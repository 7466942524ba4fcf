using System;
using System.Windows.Browser;
using ESRI.ArcGIS.Mapping.Core;
using System.Windows.Resources;
using System.Xml.XPath;
using Microsoft.SharePoint.Client;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Resources;
using ESRI.ArcGIS.Mapping.DataSources.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// A configuration provider used to retrieve ArcGIS specific settings from a SharePoint site.
    /// </summary>
    public class SharePointConfigurationProvider : FileConfigurationProvider
    {
        /// <summary>
        /// Contains a serialized configuration object created using Configuration.ExportConfiguration()
        /// that has been personalized by the user.
        /// </summary>
        public string PersonalizedConfiguration { get; set; }

        public override void GetConfigurationAsync(object userState, EventHandler<GetConfigurationCompletedEventArgs> onCompleted, EventHandler<ExceptionEventArgs> onFailed)
        {
            if (String.IsNullOrEmpty(PersonalizedConfiguration))
            {
                base.GetConfigurationAsync(userState, onCompleted, onFailed);
            }
            else
            {
                this.LoadConfigurationFromXmlString(PersonalizedConfiguration, userState, onCompleted, onFailed);
            }
        }
    }
}
