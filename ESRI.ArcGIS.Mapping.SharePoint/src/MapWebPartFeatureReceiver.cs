/*
 * A feature receiver that declares no members of its own, so MapWebPartFeatureReceiverBase
 * supplies all of its behavior; the Guid attribute gives the class a fixed identifier.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint
{
    using System;
    using System.Security.Permissions;
    using System.Runtime.InteropServices;

    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.WebParts;

    [Guid("f44adae4-fbba-4f8d-a8b2-66e2ea059a0f")]
    public class MapWebPartFeatureReceiver : MapWebPartFeatureReceiverBase
    {
    }
}
