/*
 * Mirrors geometry edits on external-data list items back to the external system and keeps
 * deletions in step. When an item is added or updated, the receiver finds the linked external
 * entity instance through the list's external data field. It copies either X/Y coordinates or a
 * JSON shape from the incoming values onto that instance, saves it, and may run geo-enrichment.
 * Which form is copied is read from the list's root-folder property bag, so a list must carry
 * those keys before the receiver can act. Deleting a list item deletes its external instance
 * first.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.Collections.Generic;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.SharePoint.BusinessData.SharedService;
using Microsoft.BusinessData.Infrastructure;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.BusinessData.Infrastructure;
using Microsoft.Office.Server;
using Microsoft.Office.Server.Utilities;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Client.Geometry;
using System.Globalization;
using Microsoft.Office.Server.Administration;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public class BCSListItemEventReceiver : SPItemEventReceiver
    {
        public override void ItemAdded(SPItemEventProperties properties)
        {
            base.ItemAdded(properties);
            // Adds are handled exactly like updates, so a new item that already has a shape is
            // written to the external system at once.
            this.ItemUpdated(properties);
        }

        public override void ItemUpdated(SPItemEventProperties properties)
        {
            base.ItemUpdated(properties);
            
            // The work runs with elevated rights, and every failure inside is caught and only
            // traced, so the user's edit is not rolled back by this handler.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {

                    SPListItem spListItem = properties.ListItem;
                    SPList bdcList = properties.List;
                    IEntityInstance bcsItem = getEntityInstanceByListItem(spListItem);
                    // Items with no linked external instance, such as those with an empty related
                    // value, are skipped without any trace.
                    if (bcsItem == null)
                    {
                        return;
                    }

                    // The pattern is kept as a root-folder property on the list; a list without it
                    // throws on this unboxing and ends in the catch, and any enum value other than
                    // the two cases leaves the external item untouched.
                    BdcGeometryPattern geometryPattern = (BdcGeometryPattern)bdcList.GetRootFolderProperty("ExternalGeometryPattern");
                    switch (geometryPattern)
                    {
                        case BdcGeometryPattern.LatLng:
                            // Both coordinates must be present and non-empty; a half-filled pair
                            // leaves the external item unchanged.
                            if ((properties.AfterProperties["ShapeX"]) == null || (properties.AfterProperties["ShapeX"].Equals(string.Empty)) ||
                                (properties.AfterProperties["ShapeY"]) == null || (properties.AfterProperties["ShapeY"].Equals(string.Empty)))
                            {
                                //if shape is not defined, exit.
                                return;
                            }
                            // Invariant culture fixes the number format regardless of the server's
                            // locale, e.g. "12.5" parses as 12.5.
                            double x = Convert.ToDouble(properties.AfterProperties["ShapeX"], CultureInfo.InvariantCulture);
                            double y = Convert.ToDouble(properties.AfterProperties["ShapeY"], CultureInfo.InvariantCulture);
                            bcsItem["BCSShapeX"] = x;
                            bcsItem["BCSShapeY"] = y;
                            // The external instance is saved before enrichment, so the coordinates
                            // persist even if enrichment then throws.
                            bcsItem.Update();

                            // Enrichment runs inside DisabledEventsScope, and only when the list
                            // has either enrichment key set; the scope ends when the using block
                            // exits.
                            using (DisabledEventsScope disabledEventsScope = new DisabledEventsScope())
                            {
                                if (bdcList.GetRootFolderProperty("DataEnrichParameter") != null ||
                                    bdcList.GetRootFolderProperty("EnrichDatabaseTable") != null)
                                {
                                    // The point is built from the same X/Y just written, in
                                    // SPConstants.GCSSpatialReference, so enrichment sees exactly
                                    // the stored location.
                                    GeoEnrichmentSharePointHelper.EnrichDataWithGeometry(spListItem, new MapPoint(x, y, SPConstants.GCSSpatialReference));
                                }
                            }

                            break;
                        case BdcGeometryPattern.ShapeAsJson:
                            // Only null is rejected here, so an empty string is still written to
                            // the external item as the shape.
                            if ((properties.AfterProperties["Shape"]) == null)
                            {
                                //if shape is not defined, exit.
                                return;
                            }
                            string jsonShape = properties.AfterProperties["Shape"] as string;
                            // The JSON text is stored as given and is parsed only if enrichment
                            // runs.
                            bcsItem["BCSShapeColumn"] = jsonShape;
                            bcsItem.Update();

                            using (DisabledEventsScope disabledEventsScope = new DisabledEventsScope())
                            {
                                if (bdcList.GetRootFolderProperty("DataEnrichParameter") != null ||
                                    bdcList.GetRootFolderProperty("EnrichDatabaseTable") != null)
                                {
                                    GeoEnrichmentSharePointHelper.EnrichDataWithGeometry(spListItem, JavaScriptGeometrySerializer.Deserialize(jsonShape));
                                }
                            }

                            break;
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions are traced under the category shown and swallowed, so the save
                    // that raised the event still completes.
                    SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("Esri", TraceSeverity.Unexpected, EventSeverity.ErrorCritical), TraceSeverity.Unexpected, ex.Message);
                }
            });
        }

        public override void ItemDeleted(SPItemEventProperties properties)
        {
            base.ItemDeleted(properties);
        }

        public override void ItemDeleting(SPItemEventProperties properties)
        {
            // The external instance is removed while the list item still exists, because its
            // related identity value must be read from the item.
            base.ItemDeleting(properties);
            // delete related bcs item first
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                IEntityInstance bcsItem = getEntityInstanceByListItem(properties.ListItem);
                if (bcsItem != null)
                {
                    bcsItem.Delete();
                }
            });
            
        }

        /// <summary>
        /// Resolves the external entity instance linked to a list item. The list's
        /// ExternalDataFieldName property names a business data field, whose entity namespace and
        /// name locate the entity in the farm's metadata catalog, and whose related field holds the
        /// encoded instance id. Returns null when the item is null or its related value is empty.
        /// </summary>
        private IEntityInstance getEntityInstanceByListItem(SPListItem listItem)
        {
            if (listItem == null)
            {
                return null;
            }

            // find the external data field.
            SPList spList = listItem.ParentList;
            SPField spLookupField = null;
            try
            {
                spLookupField = spList.Fields[spList.GetRootFolderProperty("ExternalDataFieldName") as string];
            }
            catch (ArgumentException)
            {
            }
            if (spLookupField == null)
                return null;

            SPBusinessDataField spBusinessDataField = (SPBusinessDataField)spLookupField;

            // Retrieve entity
            SPServiceContext spCtx = SPServiceContext.GetContext(spList.ParentWeb.Site);
            IMetadataCatalog bdcMetadataCatalog = null;
            BdcService bdcService = SPFarm.Local.Services.GetValue<BdcService>(String.Empty);
            if (null != bdcService)
            {
                bdcMetadataCatalog = bdcService.GetDatabaseBackedMetadataCatalog(spCtx);
            }
            IEntity entity = bdcMetadataCatalog.GetEntity(spBusinessDataField.EntityNamespace, spBusinessDataField.EntityName);

            if (listItem == null || listItem[spBusinessDataField.RelatedField] == null)
            {
                return null;
            }

            // Retrieve entity instance
            object[] identityValues = EntityInstanceIdEncoder.DecodeEntityInstanceId(listItem[spBusinessDataField.RelatedField].ToString());
            // Only the first decoded value becomes the lookup identity, and any further identifier
            // parts are ignored.
            Identity lookupIdentity = new Identity(identityValues[0]);

            // The lookup is scoped to the LOB system instance named on the business data field.
            IEntityInstance bcsItem = entity.FindSpecific(lookupIdentity, entity.GetLobSystem().GetLobSystemInstances()[spBusinessDataField.SystemInstanceName]);
            return bcsItem;
        }
    }

}
