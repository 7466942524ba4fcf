// Tests of the connect site workflow: the association form's OK starts it, and its activation connects a new list
// to the external content type of a SQL table.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.BusinessData.SharedService;
using Microsoft.SharePoint.Workflow;
using Xunit;

namespace Tests.WebParts
{
    public class BCSWorkflowHelperTests
    {
        /// <summary>
        /// Returns the farm's BdcService, creating and registering it on first use. The lock on the
        /// test type keeps tests in this class from adding two services.
        /// </summary>
        private static BdcService bdcService()
        {
            lock (typeof(BCSWorkflowHelperTests))
            {
                BdcService service = SPFarm.Local.Services.GetValue<BdcService>(string.Empty);
                if (service == null)
                {
                    service = new BdcService();
                    SPFarm.Local.Services.Add(service);
                }
                return service;
            }
        }

        [Fact]
        public void OkStartsTheConnectWorkflowWhoseActivationConnectsAListToTheTable()
        {
            // A unique entity name per run, so models imported into the shared farm service do not
            // collide.
            string entityName = "Parcels" + Guid.NewGuid().ToString("N");
            // The same field object serves as IdentityField and as the first entry of FieldInfos.
            var id = new BDCDbField { BdcDbFieldName = "ParcelId", BdcDbFieldType = "System.Int32", IsKey = true };
            // The generated model is imported, so the workflow can later find the external content
            // type by entityName.
            bdcService().ImportModel(new EM4SPBdcmFileGenerator
            {
                NameSpace = "http://localhost/sites/bcs",
                EntityName = entityName,
                DatabaseConnectionString = "Data Source=db;Initial Catalog=gis",
                DatabaseTableName = "dbo.Parcels",
                GeometryColumnName = "Shape",
                NativeSpatialType = SPConstants.SQLServerGeographyTypeFullName,
                GeometryServiceUrl = "http://localhost/Geometry/GeometryServer",
                GeometryPattern = BdcGeometryPattern.LatLng,
                IdentityField = id,
                FieldInfos = new List<BDCDbField> { id, new BDCDbField { BdcDbFieldName = "Owner", BdcDbFieldType = "System.String" } }
            }.GenerateSchema());

            // A unique site URL per run, for the same reason as the entity name.
            SPWeb web = SPFarm.Local.CreateSite("http://localhost/sites/bcs" + Guid.NewGuid().ToString("N")).RootWeb;
            // Makes the new site's root web the current context for the helper calls below.
            SPContext.Current = new SPContext(web);
            // The location field type must be registered for the connect step to add a field of
            // that type.
            SPFarm.Local.RegisterFieldType(SPConstants.LocationOnMapCustomFieldTypeName, typeof(LocationOnMapCustomField));
            var template = new SPWorkflowTemplate(new Guid(SPConstants.BCSWorkflowId), SPConstants.BCSWorkflowName);
            web.WorkflowTemplates.Add(template);
            SPList tasks = web.Lists[web.Lists.Add("Tasks", "", SPListTemplateType.Tasks)];
            SPList history = web.Lists[web.Lists.Add("Workflow History", "", SPListTemplateType.WorkflowHistory)];
            // A web association of the template under the workflow's id and name, with its tasks
            // and history lists, is what the OK step starts.
            web.WorkflowAssociations.Add(SPWorkflowAssociation.CreateWebAssociation(template, SPConstants.BCSWorkflowName, tasks, history));
            // UseExistECT points at the imported entity. IsShapeXY leads to the ShapeX and ShapeY
            // fields checked below.
            var data = new BCSWorkflowAssociationData { ECTName = entityName, UseExistECT = true, IsShapeXY = true, ConnectListName = "Parcels", IDField = "ParcelId" };

            BCSWorkflowHelper.On_OK_Click_StartWrokflow(JsonSerializer.Serialize(data), "", "");
            // The farm keeps the started site workflow; its activation runs the helper as the workflow would.
            SPWorkflow started = web.Workflows.Cast<SPWorkflow>().Single();
            // The started workflow belongs to the association made from the BCS template.
            Assert.Equal(new Guid(SPConstants.BCSWorkflowId), started.ParentAssociation.BaseId);
            BCSWorkflowHelper.InvokeWorkflow(started.ActivationProperties);

            SPList list = web.Lists["Parcels"];
            // Markers stored on the root folder record the list kind and the geometry pattern.
            Assert.Equal("ConnectedList", list.GetRootFolderProperty(SPConstants.ListType));
            Assert.Equal(BdcGeometryPattern.LatLng, (BdcGeometryPattern)list.GetRootFolderProperty(SPConstants.ExternalGeometryPattern));
            // The external data field is found through the internal name saved on the root folder.
            var external = (SPBusinessDataField)list.Fields.GetFieldByInternalName((string)list.GetRootFolderProperty(SPConstants.ExternalDataFieldName));
            Assert.Equal(entityName, external.EntityName);
            var location = (LocationOnMapCustomField)SharepointUtils.GetFirstFieldOfTypeName(list, SPConstants.LocationOnMapCustomFieldTypeName);
            Assert.Equal(SPConstants.ShapeX, location.LocationFieldConfiguration.CoordinateFieldsMapping.XCoordinateFieldName);
            Assert.True(list.Fields.ContainsField(SPConstants.ShapeX) && list.Fields.ContainsField(SPConstants.ShapeY));
            // Each receiver is flattened to "Class:Type" so the three expected registrations can
            // be matched as strings.
            var receivers = list.EventReceivers.Cast<SPEventReceiverDefinition>().Select(r => r.Class + ":" + r.Type).ToList();
            Assert.Contains(typeof(BCSListEventReceiver).FullName + ":" + SPEventReceiverType.ListDeleted, receivers);
            Assert.Contains(typeof(BCSListItemEventReceiver).FullName + ":" + SPEventReceiverType.ItemUpdated, receivers);
            Assert.Contains(typeof(BCSListItemEventReceiver).FullName + ":" + SPEventReceiverType.ItemDeleting, receivers);
        }
    }
}
