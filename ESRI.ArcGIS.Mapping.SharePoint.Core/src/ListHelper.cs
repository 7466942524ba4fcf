/*
 * Holds the fixed names the app uses for its lists, columns, configuration files and add-in
 * packages, with "_old" variants that keep earlier display names recognisable. It also defines
 * LocationOnMapColumnValue, a data-contract value for a map-location column that notifies bindings
 * when its selection state or last geocoded address changes. The constants mix const fields, which
 * are compiled into calling assemblies, static fields, which are set once at type initialisation,
 * and get-only properties, which return the same literal on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Web;
using System.Text.RegularExpressions;

using System.Data.SqlClient;
using System.Data.Common;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

using ESRI.ArcGIS.Mapping.SharePoint.Core;

using ESRI.ArcGIS.Mapping.Core.GeoEnrich;
using ESRI.ArcGIS.Mapping.Core;
using Feature = ESRI.ArcGIS.Mapping.Core.GeoEnrich.Feature;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using System.Xml.XPath;
using Microsoft.Office.SecureStoreService.Server;


namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// Holds plain string constants only. Members with the same text, such as the several "URL"
    /// entries, are separate names for columns in different lists.
    /// </summary>
    public static class ListConstants
    {
        //custom field type name
        public const string LocationOnMapCustomFieldTypeName = "ESRI.ArcGIS.Mapping.SharePoint.Location";

        #region Solution generated default column Names
        /// <summary>
        /// File names, extensions included, of the configuration documents and add-in packages.
        /// </summary>
        public static string MAP_DOCUMENT_NAME = "MapWebPartStartupMapDocument.xaml";
        public static string DEFAULT_MAP_DOCUMENT_NAME = "DefaultConfiguration.xml";
        public static string DEFAULT_LAYOUT_DOCUMENT_NAME = "DefaultLayout.xaml";
        public static string DEFAULT_TOOLS_DOCUMENT_NAME = "DefaultTools.xml";
        public static string LOCATION_FIELD_MAP_DOCUMENT_NAME = "LocationOnMapStartupMapDocument.xaml";
        public static string DEFAULT_LINEAR_GRADIENT_BRUSHES_DOCUMENT_NAME = "DefaultLinearGradientBrushes.xaml";
        public static string HEAT_MAP_GRADIENT_BRUSHES_DOCUMENT_NAME = "HeatMapLinearGradientBrushes.xaml";
        public static string LOCATE_WORKFLOW_CONFIGURATION_NAME = "LocateWorkflowConfiguration.xml";
        public static string DEFAULT_ESRI_MAP_TOOLS_CONFIGURATION_NAME = "tool_collections.json.txt";
        public static string DEFAULT_ESRI_MAP_BEHAVIORS_CONFIGURATION_NAME = "behaviors.json.txt";
        public static string MEASURE_TOOL_XAP_NAME = "MeasureTool.AddIns.xap";
        public static string PRINT_TOOL_XAP_NAME = "PrintTool.AddIns.xap";
        public static string QUERY_RELATED_RECORDS_TOOL_XAP_NAME = "QueryRelatedRecords.AddIns.xap";   
        #endregion
        #region OOTB List Default field name
        /// <summary>
        /// Internal names of columns that SharePoint lists provide by default.
        /// </summary>
        public static string Title = "Title";
        public static string Description = "Description";
        public static string ThumbnailUrl = "ThumbnailUrl";
        public static string URL = "URL";
        public static string LinkTitle = "LinkTitle";
        public static string Custom = "Custom";
        public static string Name = "Name";
        #endregion

        #region Location on Map Field Helper
        /// <summary>
        /// The current display name of the custom location field; the _old member keeps the earlier
        /// name.
        /// </summary>
        public static string LocationOnMapDisplayName = "Esri Maps Location";
        public static string LocationOnMapDisplayName_old = "ArcGIS Location";
        #endregion

        #region List names
        //--NEW--
        public const string ListID = "List";
        public const string BaseMapConfigList = "Esri Maps Base Maps";
        public const string LocationFieldsList = "Esri Maps Location Fields";
        public const string ListLocationPropertiesList = "Esri Maps List Location Properties";
        public const string LocatorConfigList = "Esri Maps Locators";        
        public const string ConfigurationFilesSharedDocumentLibrary = "Esri Maps Configuration Files";
        public const string SymbolSharedDocumentLibrary = "Esri Maps Symbols";
        public const string ExtensionsList = "Esri Maps Extensions";
        public const string ExtensionsDocumentLibrary = "Esri Maps Extension Packs";
        /// <summary>
        /// Name of the URL column in the extensions list.
        /// </summary>
        public const string ExtensionsList_Url = "URL";
        public const string FrameworkFilesSharedDocumentLibrary = "ArcGIS Framework Files";
        public const string PrintingDocumentLibrary = "Esri Maps Printing Files";
        public const string ConnectionsList = "Esri Maps Connections";

        //--OLD--
        public const string BaseMapConfigList_old = "ArcGIS Mapping Base Maps";
        public const string LocationFieldsList_old = "ArcGIS Mapping Location Fields";
        public const string ListLocationPropertiesList_old = "ArcGIS Mapping List Location Properties";
        public const string LocatorConfigList_old = "ArcGIS Mapping Locators";        
        /// <summary>
        /// This older list name has no current counterpart among the new names above.
        /// </summary>
        public const string GeometryServiceList_old = "ArcGIS Mapping Geometry Services";
        public const string ConfigurationFilesSharedDocumentLibrary_old = "ArcGIS Mapping Configuration Files";        
        public const string SymbolSharedDocumentLibrary_old = "ArcGIS Mapping Symbols";      
        /// <summary>
        /// One older name here corresponds to two current names, ExtensionsList and
        /// ExtensionsDocumentLibrary.
        /// </summary>
        public const string ExtensionsSharedDocumentLibrary_old = "ArcGIS Mapping Extensions";
        
        public const string PrintingDocumentLibrary_old = "ArcGIS Printing Files";
        public const string ConnectionsList_old = "ArcGIS Mapping Connections";
                
        #endregion

        #region Base Maps List Helper

        public static string BaseMapConfigList_DisplayName = "Display Name";
        public static string BaseMapConfigList_ThumbnailImage = "Thumbnail Image";

        /// <summary>
        /// Each column has an old and a current spelling, for example "BaseMap Type" and "Base Map
        /// Type".
        /// </summary>
        public static string BaseMapConfigList_BaseMapType_Old = "BaseMap Type";
        public static string BaseMapConfigList_BaseMapType = "Base Map Type";

        public static string BaseMapConfigList_Url_Old = "Url";
        public static string BaseMapConfigList_Url = "Map Service URL";
        #endregion


        #region Advanced Configuration List Helper
        public static string ConfigurationSettingList = "Esri Maps Configuration Settings";
        /// <summary>
        /// Unlike the list name above, the column name is a get-only property.
        /// </summary>
        public static string ConfigurationSettingList_Value { get { return "Value"; } }
        #endregion
        #region Location Fields List HelperSS
        public static string LocationFieldsList_LocationParameter { get { return "Location Parameter"; } }
        public static string LocationFieldsList_Aliases { get { return "Aliases"; } }
        #endregion
        #region List Location Properties List Helper
        public static string ListLocationPropertiesList_PermittedUsers { get { return "Permitted Auto Address Match Users"; } }
        public static string ListLocationPropertiesList_AllowAnonymous { get { return "Allow Anonymous Address Matching"; } }
        public static string ListLocationPropertiesList_Locator { get { return "Locator"; } }
        public static string ListLocationPropertiesList_LocateByAddress { get { return "Locate By Address"; } }
        public static string ListLocationPropertiesList_AddressMapping { get { return "Address Mapping"; } }
        public static string ListLocationPropertiesList_CoordinateMapping { get { return "Coordinate Mapping"; } }
        /// <summary>
        /// The member name and the column title differ: ZoomFactor is the "Zoom Width" column, and
        /// ToleranceFactor below is "Search Tolerance".
        /// </summary>
        public static string ListLocationPropertiesList_ZoomFactor { get { return "Zoom Width"; } }
        public static string ListLocationPropertiesList_ToleranceFactor { get { return "Search Tolerance"; } }
        public static string ListLocationPropertiesList_ItemLimit { get { return "Item Limit"; } }
        #endregion

        #region Locators List Helper
        public static string LocatorConfigList_DisplayName { get { return "Display Name"; } }
        public static string LocatorConfigList_LocatorType { get { return "Locator Type"; } }
        public static string LocatorConfigList_Url { get { return "URL"; } }
        public static string LocatorConfigList_Description { get { return "Description"; } }
        public static string LocatorConfigList_IsDefault { get { return "Is Default"; } }
        public static string LocatorConfigList_AddressFields { get { return "Address Fields"; } }
        /// <summary>
        /// Defined among the locator names but refers to the URL column of the geometry service
        /// list.
        /// </summary>
        public static string GeometryServiceList_Url { get { return "URL"; } }
        #endregion

        #region Symbol List
        /// <summary>
        /// A description sentence for the symbols list, not a column name.
        /// </summary>
        public static string SymbolsList_Description { get { return "List of symbol configuration files"; } }
        public static string SymbolsList_Name { get { return "Name"; } }
        public static string SymbolsList_Path { get { return "Path"; } }
        public static string SymbolsList_DisplayName { get { return "Display Name"; } }
        public static string SymbolsList_GeometryType { get { return "Geometry Type"; } }

        /// <summary>
        /// Const internal field names; "FileRef" is SharePoint's built-in field holding an item's
        /// server-relative URL.
        /// </summary>
        public const string SymbolsDisplayName = "ArcGISSymbolsDisplayName";
        public const string SymbolsGeometryType = "ArcGISGeometryType";
        public const string SymbolsFileUrl = "URL";
        public const string SymbolsFileRef = "FileRef";

        #endregion

        #region Server Connections Helper
        public static string ConnectionsList_Url { get { return "URL"; } }
        public static string ConnectionsList_Name { get { return "Name"; } }
        /// <summary>
        /// The connection-type member maps to the column titled "Server".
        /// </summary>
        public static string ConnectionsList_ConnectionType { get { return "Server"; } }

        /// <summary>
        /// Geometry type names as plain strings.
        /// </summary>
        public static string Point { get { return "Point"; } }
        public static string Polyline { get { return "Polyline"; } }
        public static string Polygon { get { return "Polygon"; } }

        //Extension Helpers
        public static Guid GeocodeWorkflowBaseId = new Guid("{A2E22F46-D4FC-4C09-A590-B975D9772A1F}");

        //Cutome content type for files which can link to documents/symbols
        public static string LinkToDocumentCustomContentType { get { return "Link To Symbols Document"; } }

        //OOTB content type for files which can link to documents/symbols
        public const string LinkToDocumentSPBuildInContentType = "Link to a Document";

        /// <summary>
        /// Computed once when the type is initialised, with the hive prefix inserted after
        /// "/_layouts/"; an empty prefix gives "/_layouts/ESRI.ArcGIS.Mapping.SharePoint". If
        /// GetHivePrefix throws, every later use of ListConstants fails with a
        /// TypeInitializationException.
        /// </summary>
        public static string EsriMapsWebRootPath = string.Format("/_layouts/{0}ESRI.ArcGIS.Mapping.SharePoint",SharepointUtils.GetHivePrefix());

        #endregion

        public static string ArcGISConnection = "http://www.arcgis.com";
        /// <summary>
        /// The suffix text "_backup".
        /// </summary>
        public const string BackupFileSurfix = "_backup";
    }

    /// <summary>
    /// Only members marked DataMember take part in serialisation. Of those, only
    /// HasSelectionBeenMade and LastGeocodedAddress raise PropertyChanged; the candidate list, the
    /// selected candidate and the task item id change without notifying bindings.
    /// </summary>
    [DataContract]
    public class LocationOnMapColumnValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to -1 when built with new. DataContractSerializer does not run field
        /// initialisers, so an instance it creates from data that lacks this member holds 0.
        /// </summary>
        private int _associatedTaskListItemId=-1;
        [DataMember]
        public List<AddressCandidateExtension> AddressCandidates { get; set; }
        [DataMember]
        public AddressCandidateExtension SelectedCandidate { get; set; }

        private bool _hasSelectionBeenMade;

        [DataMember]
        public bool HasSelectionBeenMade
        {

            get
            {
                return _hasSelectionBeenMade;
            }
            set
            {
                // The equality check means assigning the current value raises no event.
                if (_hasSelectionBeenMade != value)
                {
                    _hasSelectionBeenMade = value;
                    OnPropertyChanged("HasSelectionBeenMade");
                }
            }
        }

        private string _lastGeocodedAddress;
        [DataMember]
        public string LastGeocodedAddress
        {
            get
            {
                return _lastGeocodedAddress;
            }
            set
            {
                // String != compares values, so assigning an equal string from another source
                // raises no event.
                if (_lastGeocodedAddress != value)
                {
                    _lastGeocodedAddress = value;
                    OnPropertyChanged("LastGeocodedAddress");
                }
            }
        }

        [DataMember]
        public int AssociatedTaskListItemId
        {
            get {
                return _associatedTaskListItemId;
            }

            // Assigns without raising PropertyChanged, so bound views do not refresh when this
            // changes.
            set
            {
                _associatedTaskListItemId = value;
            }
        }

        /// <summary>
        /// Raises PropertyChanged with this instance as the sender; does nothing when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
