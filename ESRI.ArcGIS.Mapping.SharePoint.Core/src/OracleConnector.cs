using ESRI.ArcGIS.Client.Geometry;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.BusinessData.Runtime;
namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// Provides connector information and supports connections to Oracle datasource.
    /// </summary>
    public class OracleConnector : EM4SPConnectorBase
    {
    }
}
