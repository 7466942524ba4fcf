/*
 * Shared names and values used across the add-in: SharePoint field internal names, root folder
 * property keys, workflow names and ids, Secure Store credential keys, map size values, and the
 * spatial reference in which geocoded coordinates are stored. Other classes read these values
 * instead of repeating string literals.
 */
using ESRI.ArcGIS.Client.Geometry;
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public class SPConstants
    {
        // The none field name means that SPListItem doesn't have matched field,
        // The user should config Address fields mappings for such column.
        public const string None = "-None-";

        // X, Y, Shape, Longitude, Latitude and ExternalGeometryPattern are all internal names of SharePoint fields, 
        // So if you want to get display names or other properties of the fields, please use SPField API.
        public const string ShapeX = "ShapeX";
        public const string ShapeY = "ShapeY";
        public const string ShapeColumn = "Shape";

        //BCSSpatial column
        public const string BCSShapeX = "BCSShapeX";
        public const string BCSShapeY = "BCSShapeY";
        public const string BCSShapeColumn = "BCSShapeColumn";

        public const string Longitude = "Longitude";
        public const string Latitude = "Latitude";
        public const string ExternalGeometryPattern = "ExternalGeometryPattern";
        public const string ExternalDataFieldName = "ExternalDataFieldName";
        /// <summary>
        /// Root folder property key. Its presence on a list turns on geo-enrichment after geocoding
        /// in updateListItemForCoordinateCols.
        /// </summary>
        public const string DataEnrichParameter = "DataEnrichParameter";
        public const string EnrichDatabaseTable = "EnrichDatabaseTable";
        /// <summary>
        /// Root folder property key. The value "ConnectedList" makes
        /// updateListItemForCoordinateCols skip enrichment.
        /// </summary>
        public const string ListType = "ListType";

        /// <summary>
        /// Windows service name of the SharePoint Timer Service.
        /// </summary>
        public const string SharePointTimerServiceInternalName = "SPTimerV4";
        public const string EsriLocateWorkflowName = "EsriLocateWorkflow";
        public const string ExternalSQLTableSpatialColumnName = "EsriShape";
        /// <summary>
        /// Full type names of the SQL Server spatial CLR types, compared as strings, so no
        /// reference to Microsoft.SqlServer.Types is needed here.
        /// </summary>
        public const string SQLServerGeometryTypeFullName = "Microsoft.SqlServer.Types.SqlGeometry";
        public const string SQLServerGeographyTypeFullName = "Microsoft.SqlServer.Types.SqlGeography";

        //Esri Locate and Enrich Workflow for List BCS
        public const string BCSWorkflowName = "Esri Maps Connect";

        /// <summary>
        /// Static and shared by every caller. The geocoder compares candidate references to it with
        /// Equals and projects into it, so the stored ShapeX and ShapeY values are in this
        /// reference.
        /// </summary>
        public static SpatialReference GCSSpatialReference = new SpatialReference(4326);
        /// <summary>
        /// A 45-second span (hours, minutes, seconds).
        /// </summary>
        public static TimeSpan DefaultWaitingTime = new TimeSpan(0, 0, 45);
        public const string Cipher = "<CIPHER_PASSPHRASE>";

        public const string EsriCustomLocationType = "EsriCustomLocationType";
        public const string X = "X";
        public const string Y = "Y";

        public const string LocateAddressWorkflowId = "a6ef3fb1-0d21-414b-8a46-b01d484d8e10";

        public const string BCSWorkflowId = "d4d8368e-a14c-4fd5-9161-b050effb6abe";
        public const string BCSExternalColumnName = "ExtCol";
        public const string BCSEXternalColumnTypeAsString = "BusinessData";

        public const string DefualtEM4SPBdcNameSpace = "ESRI.ArcGIS.Mapping.SharePoint";
        /// <summary>
        /// XAML namespace mapping in clr-namespace form, used together with the prefix on the next
        /// line.
        /// </summary>
        public const string esriSharePointNamespace = "clr-namespace:ESRI.ArcGIS.Mapping.SharePoint.Client.Core;assembly=ESRI.ArcGIS.Mapping.SharePoint.Client.Core";
        public const string esriSharePointNamespacePrefix = "esriSharePoint";
        /// <summary>
        /// Type name that GetFirstFieldOfTypeName searches for to find the field that receives the
        /// JSON candidates.
        /// </summary>
        public const string LocationOnMapCustomFieldTypeName = "ESRI.ArcGIS.Mapping.SharePoint.Location";
        public const string ShapeXFieldName = "ESRI.ArcGIS.Mapping.SharePoint.ShapeX";
        public const string ShapeYFieldName = "ESRI.ArcGIS.Mapping.SharePoint.ShapeY";

        public const double MinMapWidth = 200.0;
        public const double MaxMapWidth = 2000.0;
        public const double MapHeight = 400.0;
        public const double MapWidth = 400.0;
        /// <summary>
        /// Sent as the Referer header on every request built by MyHttpRequestCreator.
        /// </summary>
        public const string ESRI_MAPS_FOR_SHAREPOINT_REFERER = "http://links.vendor.example/sharepoint";
        
        /// <summary>
        /// These keys name entries in the credential dictionary stored per PermissionsLevel.
        /// </summary>
        public const string SecureStoreServiceAppId = "AppId";
        public const string SecureStoreServiceAppSecret = "AppSecret";
        public const string SecureStoreServiceUserName = "UserName";
        public const string SecureStoreServiceUserPassword = "Password";
        public const string SecureStoreServiceAutoSignGuest = "AutoSignGuest";
        public const string SecureStoreServiceWorkflowAppDisplayName = "Esri Maps For SharePoint Locate Workflow";
        /// <summary>
        /// Holds the connection URL that ConfigSettingsListPropertyStorage compares with the site's
        /// current connection; on a mismatch, GetCredentials returns null.
        /// </summary>
        public const string SecureStoreServiceArcGisConnection = "ArcGISConnection";

        //Config properties of Config list
        public const string ConfigSettingsListPropertyAppName = "EsriWorkflowConfiguration";
        /// <summary>
        /// Root folder property of the configuration list that holds AppLogin credentials.
        /// ConfigSettingsListPropertyAppName above holds the Workflow ones; both are stored as
        /// encrypted JSON.
        /// </summary>
        public const string ConfigSettingsAppLoginProperty = "EsriAppConfiguration";

    }
}
