/*
 * Extension helpers for lists. One registers a synchronous event receiver; the other reads a value
 * from the list's root-folder property bag, where per-list settings such as the external geometry
 * pattern and enrichment keys are kept.
 */
using System;
using System.Linq.Expressions;
using Microsoft.SharePoint;
using Microsoft.BusinessData.Infrastructure;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.BusinessData.Infrastructure;
using Microsoft.SharePoint.BusinessData.SharedService;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class SPListExtensions
    {
        /// <summary>
        /// add a list event receiver.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="assemblyFullName"></param>
        /// <param name="receiverClassName"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="type"></param>
        public static void AddEventReceiver(this SPList list, string assemblyFullName, string receiverClassName, short sequenceNumber, SPEventReceiverType type, SPEventHostType hostype)
        {
            SPEventReceiverDefinition eventReceiverDef = list.EventReceivers.Add();
            eventReceiverDef.Assembly = assemblyFullName;
            eventReceiverDef.Class = receiverClassName;
            // Receivers are always registered as synchronous, so they run within the request that
            // raised the event.
            eventReceiverDef.Synchronization = SPEventReceiverSynchronization.Synchronous;            
            eventReceiverDef.SequenceNumber = sequenceNumber;
            eventReceiverDef.Type = type;
            eventReceiverDef.Update();
            // The list is saved after the definition, so the new registration is stored with it.
            list.Update();
        }

        public static object GetRootFolderProperty(this SPList list, string Key)
        {
            // A missing key yields null, which callers test to see whether a setting exists at
            // all.
            if (list.RootFolder.Properties[Key] != null)
            {
                return list.RootFolder.Properties[Key];
            }

            return null;
        }

        /// <summary>
        /// The column that holds a place-name lookup's geometry as JSON: the one named by the
        /// location field's shape mapping, else "Shape"; null when the list lacks it.
        /// </summary>
        public static SPField GetShapeColumn(this SPList list)
        {
            var locationField = SharepointUtils.GetFirstFieldOfTypeName(list, SPConstants.LocationOnMapCustomFieldTypeName) as ILocationOnMapCustomField;
            var mapping = locationField != null && locationField.LocationFieldConfiguration != null ? locationField.LocationFieldConfiguration.ShapeFieldMapping : null;
            string name = mapping != null && mapping.IsConfigured ? mapping.ShapeFieldName : SPConstants.ShapeColumn;
            return list.Fields.ContainsField(name) ? list.Fields.GetField(name) : null;
        }
    }
}
