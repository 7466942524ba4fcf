using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using System.Text.RegularExpressions;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
    /// <summary>
    /// Publish parameters sent with the add item request.
    /// </summary>
    [DataContract]
    public class PublishParameters
    {
        /// <summary>
        /// Runs after deserialization. It currently does nothing, so loaded values stay exactly as
        /// they arrived.
        /// </summary>
        [OnDeserialized]
        public void PostLoad(StreamingContext context)
        {
        }

        // Common

        /// <summary>
        /// The type of file being published
        /// </summary>
        [DataMember(Name = "type")]
        public PublishFileType Type { get; set; }

        /// <summary>
        /// The name of the item to be published.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The location type of the layer to be generated.
        /// </summary>
        [DataMember(Name = "locationType")]
        public LocationType LocationType { get; set; }

        // Common
        // CSV

        /// <summary>
        /// The latitude field of the CSV file.
        /// </summary>
        [DataMember(Name = "latitudeFieldName")]
        public string LatitudeFieldName { get; set; }

        /// <summary>
        /// The longitude field of the CSV file.
        /// </summary>
        [DataMember(Name = "longitudeFieldName")]
        public string LongitudeFieldName { get; set; }

        /// <summary>
        /// The address template, with a place name lookup.
        /// </summary>
        [DataMember(Name = "addressTemplate")]
        public string AddressTemplate { get; set; }

        /// <summary>
        /// The fields on the layer that are allowed for lookup.
        /// </summary>
        [DataMember(Name = "lookupFields")]
        public IDictionary<string, string> LookupFields { get; set; }

        /// <summary>
        /// The type of lookups that will be used to determine locations
        /// </summary>
        [DataMember(Name = "lookupType")]
        public string LookupType { get; set; }

        /// <summary>
        /// Whether or not locations that are not matched by address will be retried with the lookup type.
        /// </summary>
        [DataMember(Name = "allowLookupLocationType")]
        public bool AllowLookupLocationType { get; set; }

        /// <summary>
        /// Information about the layer that will be generated.
        /// </summary>
        [DataMember(Name = "layerInfo")]
        public PublishLayerInfo LayerInfo { get; set; }

        /// <summary>
        /// The description of the item to publish.
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// GP task parameter
        /// </summary>
        [DataMember(Name = "maxRecordCount", EmitDefaultValue = false)]
        public double MaxRecordCount { get; set; }

        /// <summary>
        /// The copyright text to be stored with the item.
        /// </summary>
		[DataMember(Name = "copyrightText")]
		public string CopyrightText { get; set; }

        // Common
        // CSV

        /// <summary>
        /// The column headers for a CSV file.
        /// </summary>
        [DataMember(Name = "columnNames")]
        public string[] ColumnNames { get; set; }

        /// <summary>
        /// The column delimiter for a CSV file, as either an 'Auto' or 'Comma' delimiter.
        /// </summary>
        [DataMember(Name = "columnDelimiter")]
        public string ColumnDelimiter { get; set; }

        /// <summary>
        /// The source spatial reference for a CSV file.
        /// </summary>
        [DataMember(Name = "sourceSR")]
        public SpatialReference SourceSpatialReference { get; set; }

        /// <summary>
        /// The target spatial reference for a CSV file.
        /// </summary>
        [DataMember(Name = "targetSR")]
        public SpatialReference TargetSpatialReference { get; set; }

        /// <summary>
        /// Whether or not to generalize.  If true, maxAllowableOffset all be set.
        /// </summary>
        [DataMember(Name = "generalize", EmitDefaultValue = false)]
        public bool Generalize { get; set; }

        /// <summary>
        /// Maximum allowable offset
        /// </summary>
        [DataMember(Name = "maxAllowableOffset", EmitDefaultValue = false)]
        public double MaxAllowableOffset { get; set; }

        /// <summary>
        /// Whether or not to reduce precision
        /// </summary>
        [DataMember(Name = "reducePrecision", EmitDefaultValue = false)]
        public bool ReducePrecision { get; set; }

        /// <summary>
        /// Number of digits after the decimal to preserve for reduced precision
        /// </summary>
         [DataMember(Name = "numberOfDigitsAfterDecimal", EmitDefaultValue = false)]
        public int? NumberOfDigitsAfterDecimal { get; set; }

        /// <summary>
         /// Whether or not to enforce input file size limits
        /// </summary>
        [DataMember(Name = "enforceInputFileSizeLimit", EmitDefaultValue = false)]
        public bool EnforceInputFileSizeLimit { get; set; }

        /// <summary>
        /// Whether or not to enforce output JSON feature service size limits
        /// </summary>
        [DataMember(Name = "enforceOutputJsonSizeLimit", EmitDefaultValue = false)]
        public bool EnforceOutputJsonSizeLimit { get; set; }

        // Common
        // Free-form address

        /// <summary>
        /// The source country for single address publish
        /// </summary>
        [DataMember(Name = "sourceCountry", EmitDefaultValue = false)]
        public string SourceCountry { get; set; }

        /// <summary>
        /// Maps field names to standardized names. It has no EmitDefaultValue setting, so a null
        /// dictionary is still written out.
        /// </summary>
        [DataMember(Name = "standardizedFieldNames")]
        public Dictionary<string, string> StandardizedFieldNames { get; set; }

        [DataMember(Name = "addressFields")]
        public Dictionary<string, string> AddressFields { get; set; }

        /// <summary>
        /// Left out of the JSON when null, so the portal's own choice of geocoder applies.
        /// </summary>
        [DataMember(Name = "geocodeServiceUrl", EmitDefaultValue = false)]
        public string GeocodeServiceUrl { get; set; }

        /// <summary>
        /// Members marked EmitDefaultValue = false drop out when they hold their default. For
        /// example, MaxRecordCount 0, Generalize false or a null NumberOfDigitsAfterDecimal are not
        /// sent, but a digit count of 0 is sent.
        /// </summary>
        public string ToJson()
        {
            JsonSerializer serializer = new JsonSerializer();
            return serializer.SaveObject<PublishParameters>(this);
        }

        public static PublishParameters FromJson(string json)
        {
            JsonSerializer serializer = new JsonSerializer();
            return serializer.LoadObject<PublishParameters>(json);
        }
    }

    /// <summary>
    /// Information about the generated layer.
    /// </summary>
    [DataContract]
    public class PublishLayerInfo
    {
        /// <summary>
        /// Runs after deserialization and currently does nothing.
        /// </summary>
        [OnDeserialized]
        public void PostLoad(StreamingContext context)
        {
        }

        /// <summary>
        /// The name of the layer to be generated.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The type of item to be generated.  This has been depricated with the GeoProcessing task.
        /// This parameter is no longer used.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// The geometry type of the layer.
        /// </summary>
        [DataMember(Name = "geometryType", EmitDefaultValue = false)]
        public GeometryType GeometryType { get; set; }

        /// <summary>
        /// The minimum rendering scale of the layer.
        /// </summary>
        [DataMember(Name = "minScale", EmitDefaultValue = false)]
        public double MinScale { get; set; }

        /// <summary>
        /// The maximum rendering scale of the layer.
        /// </summary>
        [DataMember(Name = "maxScale", EmitDefaultValue = false)]
        public double MaxScale { get; set; }

        /// <summary>
        /// The extent of the features in the layer.
        /// </summary>
        [DataMember(Name = "extent")]
        public Envelope Extent { get; set; }

        /// <summary>
        /// The drawing information, including the renderer and transparency.
        /// </summary>
        [DataMember(Name = "drawingInfo")]
        public DrawingInfo DrawingInfo { get; set; }

        /// <summary>
        /// Whether or not the layer supports attachments.
        /// </summary>
        [DataMember(Name = "hasAttachments")]
        public bool HasAttachments { get; set; }

        /// <summary>
        /// Use HTML to define the pop-up.
        /// </summary>
        [DataMember(Name = "htmlPopupType")]
        public string HtmlPopupType { get; set; }

        /// <summary>
        /// The object identifier of the layer.
        /// </summary>
        [DataMember(Name = "objectIdField")]
        public string ObjectIdField { get; set; }

        /// <summary>
        /// The type id of the layer.
        /// </summary>
        [DataMember(Name = "typeIdField")]
        public string TypeIdField { get; set; }

        /// <summary>
        /// A list of fields on the layer.
        /// </summary>
        [DataMember(Name = "fields")]
        public PublishField[] PublishFields { get; set; }

        /// <summary>
        /// A list of feature types that the layer supports.
        /// </summary>
        [DataMember(Name = "types")]
        public ESRI.ArcGIS.Client.FeatureService.FeatureType[] FeatureTypes { get; set; }

        /// <summary>
        /// A list of feature templates that the layer supports.
        /// </summary>
        [DataMember(Name = "templates")]
        public ESRI.ArcGIS.Client.FeatureService.FeatureTemplate[] Templates { get; set; }

        /// <summary>
        /// The capabilites of the layer, including query, create, update, delete.
        /// </summary>
        [DataMember(Name = "capabilities")]
        public string Capabilities { get; set; }
    }

    /// <summary>
    /// Information about the fields
    /// </summary>
    [DataContract]
    public class PublishField
    {
        /// <summary>
        /// Holds the name only in its sanitized form. Any assignment goes through GetSafeFieldName,
        /// including one made by a serializer that sets properties, so a name read back may differ
        /// from the one sent.
        /// </summary>
        private string _name;

        /// <summary>
        /// The name of the field.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name
        {
            get { return _name; }
            set { _name = GetSafeFieldName(value); }
        }               

        /// <summary>
        /// The alias of the field.
        /// </summary>
        [DataMember(Name = "alias")]
        public string Alias { get; set; }

        /// <summary>
        /// The type of the field.
        /// </summary>
        [DataMember(Name = "type")]
        public FieldType Type { get; set; }

        /// <summary>
        /// The length of the field.
        /// </summary>
        [DataMember(Name = "length", EmitDefaultValue = false)]
        public int Length { get; set; }

        /// <summary>
        /// Whether or not the field is editable.
        /// </summary>
        [DataMember(Name = "editable", EmitDefaultValue = false)]
        public bool Editable { get; set; }

        /// <summary>
        /// The domain of the field.
        /// </summary>
        [DataMember(Name = "domain")]
        public ESRI.ArcGIS.Client.FeatureService.Domain Domain { get; set; }

        /// <summary>
        /// The location type of the address.
        /// </summary>
        [DataMember(Name = "locationType")]
        public string LocationType { get; set; }

        /// <summary>
        /// Builds a field name the layer can use. Null becomes an empty string. Spaces turn into
        /// underscores, and every character that is not a letter, digit or underscore is removed.
        /// The result is cut to at most 127 characters. For example, " Zip Code#" becomes
        /// "_Zip_Code".
        /// </summary>
        public static string GetSafeFieldName(string name)
        {
			// Spaces are replaced before the regex runs, so they survive as underscores instead of
			// being stripped. Because of that, Trim only removes other leading or trailing
			// whitespace, such as tabs, and those would be stripped by the regex anyway.
			string newName = name != null ? Regex.Replace(name.Replace(" ", "_").Trim(), "[\\W]", "") : string.Empty;

            // The 127-character limit applies after cleaning. A 130-character name with three
            // removed symbols therefore stays whole at 127.
            if (newName.Length > 127)
            {
                newName = newName.Substring(0, Math.Min(newName.Length, 127));
            }

            return newName;
        }

        /// <summary>
        /// The column mapping for a graphic
        /// </summary>
        public string GraphicAttributeName { get; set; }

        /// <summary>
        /// Whether or not this field is a coordinate field
        /// </summary>
        public bool IsCoordinateField { get; set; }
    }

    /// <summary>
    /// Error body returned by the portal. A reply with no error leaves the owning Error property
    /// null, which callers can test for.
    /// </summary>
    [DataContract]
    public class ErrorResponse
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        /// <summary>
        /// The key is capitalised, unlike code and message. Only a JSON key spelled exactly
        /// "Details" fills this property.
        /// </summary>
        [DataMember(Name = "Details")]
        public string Details { get; set; }
    }

    /// <summary>
    /// Reply to the analyze request. It carries the suggested publish parameters and the sample
    /// records taken from the file.
    /// </summary>
    [DataContract]
    public class AnalyzeResponse
    {
        /// <summary>
        /// The error response if there are problems with the request.
        /// </summary>
        [DataMember(Name = "error")]
        public ErrorResponse Error { get; set; }

        /// <summary>
        /// The URL of the file on the portal.
        /// </summary>
        [DataMember(Name = "fileUrl")]
        public string FileUrl { get; set; }

        /// <summary>
        /// The size of the file.
        /// </summary>
        [DataMember(Name = "fileSize")]
        public int FileSize { get; set; }

        /// <summary>
        /// The type of file.
        /// </summary>
        [DataMember(Name = "fileType")]
        public string FileType { get; set; }

        /// <summary>
        /// The published parameters.
        /// </summary>
        [DataMember(Name = "publishParameters")]
        public PublishParameters Parameters { get; set; }

        /// <summary>
        /// Records from the file, after extraction by the GP service.
        /// </summary>
        [DataMember(Name = "records")]
        public AnalyzeRecord[] Records { get; set; }

        /// <summary>
        /// Turns the whole reply, including nested parameters and records, back into a JSON string.
        /// </summary>
        public string ToJson()
        {
            JsonSerializer serializer = new JsonSerializer();
            return serializer.SaveObject<AnalyzeResponse>(this);
        }

        /// <summary>
        /// Returns null or partial data when the JSON lacks the expected keys, so check Error
        /// before using Parameters or Records.
        /// </summary>
        public static AnalyzeResponse FromJson(string json)
        {
            JsonSerializer serializer = new JsonSerializer();
            return serializer.LoadObject<AnalyzeResponse>(json);
        }
    }

    /// <summary>
    /// One row of the analysed file, with every value given as a string keyed by column name.
    /// </summary>
    [DataContract]
    public class AnalyzeRecord
    {
        [DataMember(Name = "attributes")]
        public Dictionary<string, string> Attributes { get; set; }
    }

    /// <summary>
    /// A single publish request may report more than one service, and each service carries its own
    /// job id or error.
    /// </summary>
    [DataContract]
    public class PublishResponse
    {
        /// <summary>
        /// List of the services that were published.
        /// </summary>
        [DataMember(Name = "services")]
        public PublishService[] Services { get; set; }
    }

    /// <summary>
    /// JobId is used to poll the job. Error is set instead when that service failed to start.
    /// </summary>
    [DataContract]
    public class PublishService
    {
        /// <summary>
        /// The job ID for the GeoProcessing job that was started.
        /// </summary>
        [DataMember(Name = "jobId")]
        public string JobId { get; set; }

        /// <summary>
        /// The error response if there are problems with the request.
        /// </summary>
        [DataMember(Name = "error")]
        public ErrorResponse Error { get; set; }

        /// <summary>
        /// The type of the service that was published.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// the URL of the service that was published.
        /// </summary>
        [DataMember(Name = "serviceurl")]
        public string ServiceUrl { get; set; }

        /// <summary>
        /// The ItemId service that was published.
        /// </summary>
        [DataMember(Name = "serviceItemId")]
        public string ServiceItemId { get; set; }        
    }

    /// <summary>
    /// Status is a plain string and is not converted to an enum. Compare it against the listed
    /// values exactly as written.
    /// </summary>
    [DataContract]
    public class JobStatusResponse
    {
        /// <summary>
        /// The job ID for the GeoProcessing job that was started.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "jobId")]
        public string JobID { get; set; }

        /// <summary>
        /// The status of the asynchronous job.  Possible values are:
        /// esriJobSubmitted, esriJobWaiting, esriJobExecuting, esriJobSucceeded, esriJobFailed, esriJobCancelling, esriJobCancelled
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "status")]
        public string Status { get; set; }

        /// <summary>
        /// The error response if the job was not successful
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "error")]
        public string Error { get; set; }
    }

    /// <summary>
    /// Status is given as text, one of processing, partial, completed or failed. Polling ends when
    /// it reaches completed or failed.
    /// </summary>
    [DataContract]
    public class AddItemStatusResponse
    {
        /// <summary>
        /// The job ID for the asynchronous job that was started.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "itemId")]
        public string ItemID { get; set; }

        /// <summary>
        /// The status of the asynchronous job.  Possible values are:
        /// processing, partial, completed, failed
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "status")]
        public string Status { get; set; }

        /// <summary>
        /// The error response if the job was not successful
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "statusMessage")]
        public string StatusMessage { get; set; }
    }

    /// <summary>
    /// Result built in code rather than read from JSON, so it carries no data contract attributes.
    /// Error and Layers are set independently of each other.
    /// </summary>
    public class GenerateFeaturesResult
    {
        public ErrorResponse Error { get; set; }

        public List<FeatureLayer> Layers { get; set; }

 
    }

	/// <summary>
	/// Success and Error arrive separately. When the key is absent, Success keeps its default of
	/// false.
	/// </summary>
	[DataContract]
    public class AddItemResult
    {
        /// <summary>
        /// The error response if there are problems with the request.
        /// </summary>
        [DataMember(Name = "error")]
        public ErrorResponse Error { get; set; }

        /// <summary>
        /// Whether or not the request was successful.
        /// </summary>
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        /// <summary>
        /// The id of the item that was added.
        /// </summary>
        [DataMember(Name = "id")]
        public string ItemId { get; set; }
    }

    /// <summary>
    /// Drawing settings for the generated layer. The renderer is kept as an untyped key/value map
    /// so that any renderer JSON passes through unchanged.
    /// </summary>
    [DataContract]
    public class DrawingInfo
    {
        /// <summary>
        /// The backing fields are plain pass-throughs. The accessors do no validation or copying.
        /// </summary>
        private Dictionary<string, object> _renderer;
        private double _transparency;
        private bool _fixedSymbols;

        [DataMember(Name = "renderer")]
        public Dictionary<string, object> Renderer
        {
            get { return _renderer; }
            set { _renderer = value; }
        }

        [DataMember(Name = "transparency")]
        public double Transparency
        {
            get { return _transparency; }
            set { _transparency = value; }
        }

        [DataMember(Name = "fixedSymbols")]
        public bool FixedSymbols
        {
            get { return _fixedSymbols; }
            set { _fixedSymbols = value; }
        }
    }

    /// <summary>
    /// Single shared instance, created once by the static constructor. Instance therefore never
    /// returns null.
    /// </summary>
    public class Logger
    {
        private static Logger logger;

        static Logger()
        {
            logger = new Logger();
        }

        /// <summary>
        /// Protected, so outside code cannot create another instance. Only a subclass can.
        /// </summary>
        protected Logger()
        {

        }

        public static Logger Instance
        {
            get
            {
                return logger;
            }
        }

        /// <summary>
        /// Currently discards the exception, so calling it has no visible effect.
        /// </summary>
        public void LogError(Exception ex)
        {

        }

        /// <summary>
        /// Currently discards the message.
        /// </summary>
        public void LogError(string msg)
        {

        }
    }
}
