/*
 * Gathers shared names, keys, identifiers and sizes for the SharePoint mapping client: shape
 * coordinate column and field names, workflow names and IDs, Secure Store and configuration keys,
 * XAML namespace strings, map size limits, a default spatial reference and a wait time. The Secure
 * Store members hold key names such as AppId and Password, not stored credentials. Nothing here
 * runs logic. The only values not fixed at compile time are the two static fields at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// Const members are compiled into every assembly that reads them, so changing one means
    /// rebuilding those assemblies. GCSSpatialReference and DefaultWaitingTime are public static
    /// fields that are not readonly. All callers therefore share one SpatialReference with ID 4326
    /// and one TimeSpan of 0 hours, 0 minutes and 45 seconds, and an assignment anywhere changes
    /// them for everyone. The default MapWidth of 400 lies inside the MinMapWidth to MaxMapWidth
    /// range of 200 to 2000.
    /// </summary>
    public class SPConstants
    {
        /// <summary>
        /// A constant used to refer to a null value
        /// </summary>
        public const string None = "-None-";

        /// <summary>
        /// A constant that refers to the x value of a shape column
        /// </summary>
        public const string ShapeX = "ShapeX";

        /// <summary>
        /// A constant that refers to the y value of a shape column
        /// </summary>
        public const string ShapeY = "ShapeY";

        /// <summary>
        /// A constant that refers to the built in Shape column
        /// </summary>
        public const string ShapeColumn = "Shape";

        /// <summary>
        /// A constant used when referring to the Business Connectivty Service's Shape X field
        /// </summary>
        public const string BCSShapeX = "BCSShapeX";

        /// <summary>
        /// A constant used when referring to the Business Connectivity Services's Shape Y field
        /// </summary>
        public const string BCSShapeY = "BCSShapeY";

        /// <summary>
        /// A constant used when referring to the Business Connectivity Service's Shape Column field
        /// </summary>
        public const string BCSShapeColumn = "BCSShapeColumn";

        /// <summary>
        /// A constant used when referring to the Longitude column in the SharePoint List form
        /// </summary>
        public const string Longitude = "Longitude";

        /// <summary>
        /// A constant used when referring to the Latitude column in the SharePoint List form
        /// </summary>
        public const string Latitude = "Latitude";

        /// <summary>
        /// Like ShapeX, ShapeY and Latitude above, each of these values is the same text as its
        /// constant's name. Renaming the constant in code leaves the text unchanged, while editing
        /// the value changes the text wherever it is written or compared.
        /// </summary>
        public const string ExternalGeometryPattern = "ExternalGeometryPattern";
        public const string ExternalDataFieldName = "ExternalDataFieldName";
        /// <summary>
        /// DataEnrichParameter and EnrichDatabaseTable are separate keys with distinct values, even
        /// though their names share the Enrich wording.
        /// </summary>
        public const string DataEnrichParameter = "DataEnrichParameter";
        public const string EnrichDatabaseTable = "EnrichDatabaseTable";
        public const string ListType = "ListType";
        /// <summary>
        /// Unlike its neighbours, this value is not its own name: it holds SPTimerV4 as the
        /// internal name of the SharePoint timer service.
        /// </summary>
        public const string SharePointTimerServiceInternalName = "SPTimerV4";
        /// <summary>
        /// This is a workflow name only. SecureStoreServiceWorkflowAppDisplayName further down is a
        /// separate display name for a Secure Store application of a locate workflow.
        /// </summary>
        public const string EsriLocateWorkflowName = "EsriLocateWorkflow";
        /// <summary>
        /// The value EsriShape differs from the constant's name, so searching stored data for the
        /// text ExternalSQLTableSpatialColumnName will not find this column.
        /// </summary>
        public const string ExternalSQLTableSpatialColumnName = "EsriShape";

        //Constants relating to SQL Server
        public const string SQLServerGeometryTypeFullName = "Microsoft.SqlServer.Types.SqlGeometry";
        /// <summary>
        /// Both SQL Server type names are plain strings holding full namespace-qualified names, so
        /// using these constants needs no reference to the assembly that defines those types.
        /// </summary>
        public const string SQLServerGeographyTypeFullName = "Microsoft.SqlServer.Types.SqlGeography";

        /// <summary>
        /// A constant relating to the name of the SharePoint Designer workflowfor BCS
        /// </summary>
        public const string BCSWorkflowName = "Esri Maps Connect";

        /// <summary>
        /// A common value used to identify encrypted values as belonging to our server side object
        /// </summary>
        public const string Cipher = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// A constant used for the WfStartForm to ensure the form knows that this location should be started for editing
        /// as a custom location and not an address
        /// </summary>
        public const string EsriCustomLocationType = "EsriCustomLocationType";

        /// <summary>
        /// A constant for reading/writing to the WfStartForm dictionary.
        /// </summary>
        public const string X = "X";

        /// <summary>
        /// A constant for reading/writing to the WfStartForm dictionary.
        /// </summary>
        public const string Y = "Y";

         /// <summary>
        /// The internal id of the ESRI Address Workflow workflow
        /// </summary>
        public const string LocateAddressWorkflowId = "a6ef3fb1-0d21-414b-8a46-b01d484d8e10";

        /// <summary>
        /// The internal id of the Esri Maps Connect Workflow
        /// </summary>
        public const string BCSWorkflowId = "d4d8368e-a14c-4fd5-9161-b050effb6abe";

        /// <summary>
        /// The name of the new column that will be created containing the new values imported from the BCS connector
        /// </summary>
        public const string BCSExternalColumnName = "ExtCol";

        /// <summary>
        /// An I10N string used when creating a new SharePoint column for storing external data
        /// </summary>
        public const string BCSEXternalColumnTypeAsString = "BusinessData";

        /// <summary>
        /// The default namespace for com4sp
        /// </summary>
        public const string DefualtEM4SPBdcNameSpace = "ESRI.ArcGIS.Mapping.SharePoint";

        /// <summary>
        /// A xaml namespace pointer to the SharePoint.Client.Layer.Core assembly that contains all the extended LocationOnMapField functionality.
        /// </summary>
        public const string esriSharePointNamespace = "clr-namespace:ESRI.ArcGIS.Mapping.SharePoint.Client.Core;assembly=ESRI.ArcGIS.Mapping.SharePoint.Client.Core";

        /// <summary>
        /// The default SharePoint xaml namespace prefix
        /// </summary>
        public const string esriSharePointNamespacePrefix = "esriSharePoint";

        /// <summary>
        /// Built by constant concatenation, so its value is DefualtEM4SPBdcNameSpace followed by
        /// ".Location", giving "ESRI.ArcGIS.Mapping.SharePoint.Location". ShapeXFieldName and
        /// ShapeYFieldName below repeat that prefix as literal text, so changing
        /// DefualtEM4SPBdcNameSpace changes this value but not theirs.
        /// </summary>
        public const string LocationOnMapCustomFieldTypeName = DefualtEM4SPBdcNameSpace + ".Location";

        /// <summary>
        /// The name of the shapex field
        /// </summary>
        public const string ShapeXFieldName = "ESRI.ArcGIS.Mapping.SharePoint.ShapeX";

        /// <summary>
        /// The name of the shapey field
        /// </summary>
        public const string ShapeYFieldName = "ESRI.ArcGIS.Mapping.SharePoint.ShapeY";

        /// <summary>
        /// Min width that the map can be in SharePoint
        /// </summary>
        public const double MinMapWidth = 200;

        /// <summary>
        /// Max width that the map can be in SharePoint
        /// </summary>
        public const double MaxMapWidth = 2000;

        /// <summary>
        /// Height that esri.client will render the map at
        /// </summary>
        public const double MapHeight = 400;

        /// <summary>
        ///  Default width that esri.client will render the map at
        /// </summary>
        public const double MapWidth = 400;

        /// <summary>
        /// A constant that tells the Hosted ArcGIS Services that the requester is this SharePoint app instance
        /// </summary>
        public const string ESRI_MAPS_FOR_SHAREPOINT_REFERER = "http://links.vendor.example/sharepoint";
        
        #region Secure Store Constants
        /// <summary>
        /// Secure Store Service Application Id Key
        /// </summary>
        public const string SecureStoreServiceAppId = "AppId";

        /// <summary>
        /// Secure Store Service Application Secret Key
        /// </summary>
        public const string SecureStoreServiceAppSecret = "AppSecret";

        /// <summary>
        /// Secure Store Service User name Key.
        /// </summary>
        public const string SecureStoreServiceUserName = "UserName";

        /// <summary>
        /// Secure Store Service User password key.
        /// </summary>
        public const string SecureStoreServiceUserPassword = "Password";

        /// <summary>
        /// Secure Store Service Auto sign in guest key 
        /// </summary>
        public const string SecureStoreServiceAutoSignGuest = "AutoSignGuest";

        /// <summary>
        /// Secure Store Service esri maps for sharepoint workflow application key
        /// </summary>
        public const string SecureStoreServiceWorkflowAppDisplayName = "Esri Maps For SharePoint Locate Workflow";

        /// <summary>
        /// Secure Store Service arc GIS connection.
        /// </summary>
        public const string SecureStoreServiceArcGisConnection = "ArcGISConnection";

        #endregion

        #region Configuration Settings Constants
        /// <summary>
        /// Used to rerence the hidden Workflow Config list
        /// </summary>
        public const string ConfigSettingsListPropertyAppName = "EsriWorkflowConfiguration";

        /// <summary>
        /// Used to reference the hidden App Config List
        /// </summary>
        public const string ConfigSettingsAppLoginProperty = "EsriAppConfiguration";

        #endregion

        /// <summary>
        /// Our default spatial reference all the locations will eventually be stored in SharePoint. Normally
        /// we receive data from ArcGIS Server in a projected coordinate system and project it before sending it to SharePoint, but
        /// since we are handling both and for sorting/filtering the coordinates have to be the same we use this coordinate system
        /// right from the beginning
        /// </summary>
        public static SpatialReference GCSSpatialReference = new SpatialReference(4326);

        /// <summary>
        /// We need a default value to wait on async server calls because we have to wait for them to
        /// return because they are supposed to be sequential
        /// </summary>
        public static TimeSpan DefaultWaitingTime = new TimeSpan(0, 0, 45);
    }

    
}
