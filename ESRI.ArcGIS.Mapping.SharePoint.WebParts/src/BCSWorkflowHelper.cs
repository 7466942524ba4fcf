// The "Esri Maps Connect" site workflow's work. The association form's OK starts the web's connect workflow
// with the form's values; the workflow then connects a new list to an external SQL Server table: it makes the
// table's external content type from a generated model (or takes an existing one), creates the list with its
// external data column, location column, shape columns and enrichment settings, registers the BCS list and
// item receivers, and copies the table's rows into the list.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Core.GeoEnrich;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.BusinessData.Administration;
using Microsoft.SharePoint.BusinessData.SharedService;
using Microsoft.SharePoint.Workflow;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    /// <summary>
    /// Holds no state: On_OK_Click_StartWrokflow packs the three form values into a JSON string
    /// array, and InvokeWorkflow unpacks them by position (0 association data, 1 location field
    /// configuration, 2 enrichment parameter), so the two methods must keep the same order.
    /// </summary>
    public static class BCSWorkflowHelper
    {
        /// <summary>
        /// Starts the current web's connect workflow; its initiation data carries the three form values.
        /// </summary>
        public static void On_OK_Click_StartWrokflow(string associationData, string locationFieldConfiguration, string dataEnrichmentParameter)
        {
            SPWeb web = SPContext.Current.Web;
            // The association is matched by its workflow base id among the current web's
            // associations; if several match, the first one is used.
            var baseId = new Guid(SPConstants.BCSWorkflowId);
            SPWorkflowAssociation association = web.WorkflowAssociations.Cast<SPWorkflowAssociation>().FirstOrDefault(a => a.BaseId == baseId);
            // Without the association nothing is started and the caller gets the attach failure
            // message.
            if (association == null)
            {
                throw new SPException(Resources.Strings._BCS_AttachWFToConnectListFailMessage);
            }
            string initiationData = JsonSerializer.Serialize<string[]>(new[] { associationData, locationFieldConfiguration, dataEnrichmentParameter });
            // The item argument is null because the association belongs to the web, not to a list;
            // the run option asks SharePoint to run the workflow synchronously.
            web.Site.WorkflowManager.StartWorkflow(null, association, initiationData, SPWorkflowRunOptions.Synchronous);
        }

        /// <summary>
        /// The workflow's activation: connects the list the initiation data describes (a start without the
        /// association form's values has nothing to connect).
        /// </summary>
        public static void InvokeWorkflow(SPWorkflowActivationProperties workflowProperties)
        {
            if (string.IsNullOrEmpty(workflowProperties.InitiationData))
            {
                return;
            }
            string[] values = JsonSerializer.Deserialize<string[]>(workflowProperties.InitiationData);
            // Missing trailing entries become null: a one-element array gives null for both, which
            // ConnectList treats as a default location configuration and no enrichment.
            ConnectList(workflowProperties.Web, values[0], values.Length > 1 ? values[1] : null, values.Length > 2 ? values[2] : null);
        }

        /// <summary>
        /// Creates the connected list and returns it.
        /// </summary>
        private static SPList ConnectList(SPWeb web, string associationData, string locationFieldConfiguration, string dataEnrichmentParameter)
        {
            BCSWorkflowAssociationData data = JsonSerializer.Deserialize<BCSWorkflowAssociationData>(associationData);
            // IsShapeXY picks LatLng (separate X and Y columns) over ShapeAsJson (one shape
            // column); the choice is stored on the list below and decides which columns
            // addLocationColumn creates.
            BdcGeometryPattern geometryPattern = data.IsShapeXY ? BdcGeometryPattern.LatLng : BdcGeometryPattern.ShapeAsJson;
            // Null or empty configuration text falls back to a default LocationFieldConfiguration.
            LocationFieldConfiguration configuration = string.IsNullOrEmpty(locationFieldConfiguration)
                ? new LocationFieldConfiguration()
                : JsonSerializer.Deserialize<LocationFieldConfiguration>(locationFieldConfiguration);

            // The geometry service url comes from the form's configuration first, then the root
            // web's GeometryService setting, then an empty string. The external content type is
            // obtained before the list is created, so a failure there leaves the web without a new
            // list.
            IEntity entity = getEntity(web.Site, data, geometryPattern, configuration.GeometryServiceUrl ?? SharepointUtils.GetConfigurationSetting(web.Site.RootWeb, "GeometryService") ?? string.Empty);

            SPList list;
            try
            {
                // Lists.Add returns the new list's id, which the indexer turns into the list; any
                // failure is rethrown with the create-list message in front.
                list = web.Lists[web.Lists.Add(data.ConnectListName, data.ConnectListName, SPListTemplateType.GenericList)];
            }
            catch (Exception ex)
            {
                throw new SPException(string.Format("{0} {1}", Resources.Strings._BCS_CreateConnectListFailMessage, ex.Message), ex);
            }

            // These root folder properties let other code recognise the list:
            // LocationOnMapCustomFieldWebControl reads ExternalDataFieldName to find the external
            // data column. The geometry pattern is stored as its integer value.
            list.RootFolder.Properties[SPConstants.ListType] = "ConnectedList";
            list.RootFolder.Properties[SPConstants.ExternalDataFieldName] = SPConstants.BCSExternalColumnName;
            list.RootFolder.Properties[SPConstants.ExternalGeometryPattern] = (int)geometryPattern;
            // The root folder properties persist only after RootFolder.Update.
            list.RootFolder.Update();

            // The column gets the same name that was written to ExternalDataFieldName above.
            new BdcConnectListHelper(entity).addExternalDataColumn(list, SPConstants.BCSExternalColumnName);
            addLocationColumn(list, configuration, geometryPattern);
            addEnrichment(list, data, dataEnrichmentParameter);

            // All four receivers use sequence number 10000: the list receiver handles the list's
            // deletion, the item receiver handles added, updated and deleting items. They are
            // registered before the table's rows are copied in.
            list.AddEventReceiver(typeof(BCSListEventReceiver).Assembly.FullName, typeof(BCSListEventReceiver).FullName, 10000, SPEventReceiverType.ListDeleted, SPEventHostType.List);
            list.AddEventReceiver(typeof(BCSListItemEventReceiver).Assembly.FullName, typeof(BCSListItemEventReceiver).FullName, 10000, SPEventReceiverType.ItemAdded, SPEventHostType.List);
            list.AddEventReceiver(typeof(BCSListItemEventReceiver).Assembly.FullName, typeof(BCSListItemEventReceiver).FullName, 10000, SPEventReceiverType.ItemUpdated, SPEventHostType.List);
            list.AddEventReceiver(typeof(BCSListItemEventReceiver).Assembly.FullName, typeof(BCSListItemEventReceiver).FullName, 10000, SPEventReceiverType.ItemDeleting, SPEventHostType.List);

            // Without HasData the list is left empty.
            if (data.HasData)
            {
                new BdcConnectListHelper(entity).updateConnectList(list);
            }
            return list;
        }

        /// <summary>
        /// The external content type: an existing one by name, or one made from the table's model.
        /// </summary>
        private static IEntity getEntity(SPSite site, BCSWorkflowAssociationData data, BdcGeometryPattern geometryPattern, string geometryServiceUrl)
        {
            // The farm's BDC service is looked up under the empty name; without one no external
            // content type can be had, so the workflow stops with the not-found message.
            BdcService bdcService = SPFarm.Local.Services.GetValue<BdcService>(string.Empty);
            if (bdcService == null)
            {
                throw new SPException(Resources.Strings._BCS_BDCServiceNotFound);
            }
            SPServiceContext serviceContext = SPServiceContext.GetContext(site);
            IMetadataCatalog catalog = bdcService.GetDatabaseBackedMetadataCatalog(serviceContext);
            // An existing content type is chosen by name alone across all namespaces ("*"); the
            // first match wins and no match gives null.
            if (data.UseExistECT)
            {
                return catalog.GetEntities("*").FirstOrDefault(e => e.Name == data.ECTName);
            }

            // Any failure while reading the table, importing the model or reading the entity back
            // is rethrown with the create-ECT message in front.
            try
            {
                List<BDCDbField> fields;
                // The connection is needed only to read the table's columns and is closed before
                // the import.
                using (var connection = new SqlConnection(data.DBConnString))
                {
                    connection.Open();
                    fields = BdcDbHelper.getDbTableFields(connection, data.DBTableName);
                }
                // The ID and geometry columns stay in the model even when the form excluded them;
                // for example excluded {Notes, ID} with IDField "ID" drops only Notes.
                var excluded = new HashSet<string>(data.ExcludedFields ?? new string[0]);
                excluded.Remove(data.IDField);
                excluded.Remove(data.GeometryField);
                fields = fields.Where(f => !excluded.Contains(f.BdcDbFieldName)).ToList();

                // The namespace is the site url, which is also where the entity is read back after
                // the import. The identity lookup throws when the ID column is not among the kept
                // columns, and the catch turns that into the create-ECT message.
                var generator = new EM4SPBdcmFileGenerator
                {
                    NameSpace = site.Url,
                    EntityName = data.ECTName,
                    DatabaseConnectionString = data.DBConnString,
                    DatabaseTableName = data.DBTableName,
                    GeometryColumnName = data.GeometryField,
                    NativeSpatialType = data.NativeSpatialType,
                    GeometryPattern = geometryPattern,
                    GeometryServiceUrl = geometryServiceUrl,
                    FieldInfos = fields,
                    IdentityField = fields.First(f => f.BdcDbFieldName == data.IDField)
                };
                string[] errors;
                // Only the model and its properties are imported; any reported error aborts with
                // the errors joined by spaces.
                bdcService.GetAdministrationMetadataCatalog(serviceContext).ImportPackage(generator.GenerateSchema(), out errors, PackageContents.Model | PackageContents.Properties, null, null);
                if (errors != null && errors.Length > 0)
                {
                    throw new InvalidOperationException(string.Join(" ", errors));
                }
                // Same namespace and entity name as given to the generator.
                return catalog.GetEntity(site.Url, data.ECTName);
            }
            catch (Exception ex)
            {
                throw new SPException(string.Format("{0} {1}", Resources.Strings._BCS_CreateECTFailMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// The Location column with the form's configuration, pointed at the shape columns the table's rows fill.
        /// </summary>
        private static void addLocationColumn(SPList list, LocationFieldConfiguration configuration, BdcGeometryPattern geometryPattern)
        {
            try
            {
                // LatLng maps X and Y onto the ShapeX and ShapeY columns and clears the shape
                // mapping; the other pattern maps one shape column and clears the coordinate
                // mapping, so the stored configuration names only one of the two.
                // CreateShapeColumnsForList takes the configuration by ref and may replace it
                // before it is serialized below.
                if (geometryPattern == BdcGeometryPattern.LatLng)
                {
                    configuration.ShapeFieldMapping = null;
                    configuration.CoordinateFieldsMapping = new CoordinateFieldsMapping { XCoordinateFieldName = SPConstants.ShapeX, YCoordinateFieldName = SPConstants.ShapeY };
                    SharepointUtils.CreateShapeColumnsForList(list, ref configuration);
                }
                else
                {
                    configuration.CoordinateFieldsMapping = null;
                    configuration.ShapeFieldMapping = new ShapeFieldMapping { ShapeFieldName = SPConstants.ShapeColumn };
                    SharepointUtils.CreateShapeColumnIfNotExists(list);
                }
                // If the created field is not a LocationOnMapCustomField nothing is added, but the
                // list is still updated.
                var locationField = list.Fields.CreateNewField(SPConstants.LocationOnMapCustomFieldTypeName, ListConstants.LocationOnMapDisplayName) as LocationOnMapCustomField;
                if (locationField != null)
                {
                    // Serialized after the mapping is set, so the field carries the shape column
                    // names.
                    locationField.SetConfiguration(JsonSerializer.Serialize<LocationFieldConfiguration>(configuration));
                    list.Fields.Add(locationField);
                }
                list.Update();
            }
            catch (Exception ex)
            {
                throw new SPException(string.Format("{0} {1}", Resources.Strings._BCS_CreateSpatialColumnFailMessage, ex.Message), ex);
            }
        }

        /// <summary>
        /// With enrichment asked for: the enrichment columns on the list and the table, and the settings the
        /// receivers read to enrich and write back each located row.
        /// </summary>
        private static void addEnrichment(SPList list, BCSWorkflowAssociationData data, string dataEnrichmentParameter)
        {
            // Without an enrichment parameter the list gets no enrichment columns and no
            // enrichment settings.
            if (string.IsNullOrEmpty(dataEnrichmentParameter))
            {
                return;
            }
            var parameters = JsonSerializer.Deserialize<GeoEnrichmentParameterDataContract>(dataEnrichmentParameter);
            // Keys are variable aliases and values their types; a repeated alias keeps the last
            // type.
            var columns = new Dictionary<string, string>();
            foreach (PackVariable variable in parameters.Variables ?? new PackVariable[0])
            {
                columns[variable.Alias] = variable.Type;
            }
            // The same set of columns is added both to the list and to the SQL table.
            GeoEnrichmentSharePointHelper.AddColumnsToSharePointList(list, columns);
            GeoEnrichmentSharePointHelper.AddColumnsToDatabaseTable(data.DBConnString, data.DBTableName, columns);
            list.RootFolder.Properties[SPConstants.DataEnrichParameter] = JsonSerializer.Serialize<GeoEnrichmentParameterDataContract>(parameters);
            // The identity column is stored with the table so a row can be found again by its id.
            list.RootFolder.Properties[SPConstants.EnrichDatabaseTable] = JsonSerializer.Serialize<BDCDbTableConnection>(new BDCDbTableConnection
            {
                BdcDbConnectionString = data.DBConnString,
                BdcDbTableName = data.DBTableName,
                IdentityColumnName = data.IDField
            });
            // This Update persists both root folder properties set above.
            list.RootFolder.Update();
        }
    }
}
