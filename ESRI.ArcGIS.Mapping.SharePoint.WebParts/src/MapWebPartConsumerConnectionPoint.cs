/*
 * Supplies the data for a web part connection that only MapWebPart controls can consume. When the
 * map receives a list view web part, the list's workflow association with a fixed id is looked up,
 * and its association data is deserialized as geocode settings. The data is then handed to the
 * base class.
 */
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;


namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
	public class MapWebPartConsumerConnectionPoint : ConsumerConnectionPoint
	{
		public MapWebPartConsumerConnectionPoint(MethodInfo callbackMethod, Type interfaceType,
				Type controlType, string displayName, string id, bool allowsMultipleConnections)
				: base(callbackMethod, interfaceType, controlType, displayName, id, allowsMultipleConnections)
		{
		}

		public override void SetObject(System.Web.UI.Control control, object data)
		{
      var map = control as MapWebPart;  // only a MapWebPart reads the list's workflow settings.
      if (map != null)
      {
        var webpart = data as XsltListViewWebPart;
        if (webpart != null)
        {
          var list = SPContext.Current.Web.Lists[webpart.ListId];
          if (list != null)
          {
            var wa = list.WorkflowAssociations[new Guid("a6ef3fb1-0d21-414b-8a46-b01d484d8e10")];
            // Deserialization is skipped when the list has no association with that id or when its
            // data is null or empty.
            if (wa != null && !string.IsNullOrEmpty(wa.AssociationData))
            {
              var data1 = JsonSerializer.Deserialize<GeocodeWorkflowAssociationData>(wa.AssociationData);
            }
          }
        }
      }

			// This runs on every path, even when the control or data is not of the expected type.
			base.SetObject(control, data);
		}

		public override bool SupportsConnection(System.Web.UI.Control control, ConnectionInterfaceCollection secondaryInterfaces)
		{
			return control is MapWebPart;
		}
	}
}
