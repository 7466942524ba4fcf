/*
 * Holds the wizard's state for geocoding list entries and runs a column analysis against the
 * online service. IfWorldGeocoder is the entry point: it reads the geocode service description
 * and, when that lists country codes, resets the selections and calls PerformAnalysis.
 * PerformAnalysis posts the field names as one comma-separated line. Its response handler then
 * sets the detected country, the single address column and a new LocatorInfo. Changing
 * CurrentCountry from outside reruns the analysis, but the handler blocks that rerun through
 * isAnalyzeProcessing, and isFirstAnalyze lets only the first response choose the country.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Toolkit;
using ESRI.ArcGIS.Mapping.Controls.ArcGISOnline;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Miroren;
using System.Text;
using System.Runtime.Serialization;
using System.IO.IsolatedStorage;
using ESRI.ArcGIS.Mapping.Controls;
using Microsoft.SharePoint.Client;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
    /// <summary>
    /// Every property setter below compares with the stored value and raises PropertyChanged only
    /// when it differs, so assigning the same value again raises nothing.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {        
        /// <summary>
        /// Columns of the list whose Name values getAnalyzeData joins, in this order, into the text
        /// sent for analysis.
        /// </summary>
        [DataMember]
        public List<FieldInfo> Fields
        {
            get { return _fields; }
            set
            {
                if (_fields != value)
                {
                    _fields = value;
                    OnPropertyChanged("Fields");
                }
            }
        }

        [DataMember]
        public GeocodeWorkflowAssociationData GeocodeWorkflowAssociationData
        {
            get { return _geocodeWorkflowAssociationData; }
            set
            {
                if (_geocodeWorkflowAssociationData != value)
                {
                    _geocodeWorkflowAssociationData = value;
                    OnPropertyChanged("GeocodeWorkflowAssociationData");
                }
            }
        }

        /// <summary>
        /// Starts as a new instance so that the SingleColumn setter can assign its
        /// AddressFieldsMapping directly.
        /// </summary>
        [DataMember]
        public LocationFieldConfiguration LocationFieldConfiguration
        {
            get { return _fieldConf; }
            set
            {
                if (_fieldConf != value)
                {
                    _fieldConf = value;
                    OnPropertyChanged("LocationFieldConfiguration");
                }
            }
        }


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raises the event only when a handler is attached; the name passed must match the bound
        /// property for the view to pick up the change.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        [DataMember]
        public string UserName
        {
            get { return _userName; }
            set { if (_userName != value) { _userName = value; OnPropertyChanged("UserName"); } }
        }
        [DataMember]
        public string SignInError
        {
            get { return _signInError; }
            set { if (_signInError != value) { _signInError = value; OnPropertyChanged("SignInError"); } }
        }
        [DataMember]
        public bool IsSignedIn
        {
            get { return _isSignedIn; }
            set { if (_isSignedIn != value) { _isSignedIn = value; OnPropertyChanged("IsSignedIn"); } }
        }

        /// <summary>
        /// False while an analysis is in flight: PerformAnalysis clears it at the start, and the
        /// callbacks passed to it set it back to true once the response has been applied.
        /// </summary>
        bool isInitialized = false;
        public bool IsInitialized
        {
            get { return isInitialized; }
            set
            {
                if (value != isInitialized)
                {
                    isInitialized = value;
                    OnPropertyChanged("IsInitialized");
                }

            }
        }
        #region World Geocoder
        /// <summary>
        /// Sent to the analyze call as geocodeServiceUrl; IfWorldGeocoder takes its service URL as
        /// a parameter instead of reading this property.
        /// </summary>
        [DataMember]
        public string WorldGeocoderUrl
        {
            get { return _worldGeocoderUrl; }
            set { if (_worldGeocoderUrl != value) { _worldGeocoderUrl = value; OnPropertyChanged("WorldGeocoderUrl"); } }
        }
        #endregion

        /// <summary>
        /// Starts true; on later analyses it decides whether the selected country's code or "world"
        /// is sent as sourceCountry.
        /// </summary>
        [DataMember]
        public bool IsSingleCountry
        {
            get { return _isSingleCountry; }
            set { if (_isSingleCountry != value) { _isSingleCountry = value; OnPropertyChanged("IsSingleCountry"); } }
        }
        [DataMember]
        public bool IsSingleColumn
        {
            get { return _isSingleColumn; }
            set { if (_isSingleColumn != value) { _isSingleColumn = value; OnPropertyChanged("IsSingleColumn"); } }
        }
        /// <summary>
        /// Setting a non-null column replaces LocationFieldConfiguration.AddressFieldsMapping with
        /// one entry that maps "Address" to that column's Name, for example "Address" to
        /// "Location". Setting null leaves the previous mapping in place.
        /// </summary>
        [DataMember]
        public FieldInfo SingleColumn
        {
            get { return _singleColumn; }
            set
            {
                if (_singleColumn != value)
                {
                    _singleColumn = value;
                    if (_singleColumn != null)
                    {
                        AddressFieldsMappingCollection addressFieldsMapping = new AddressFieldsMappingCollection()
                                                                            {
                                                                                {"Address", _singleColumn.Name}
                                                                            };
                        LocationFieldConfiguration.AddressFieldsMapping = addressFieldsMapping;
                    }
                    OnPropertyChanged("SingleColumn");
                }
            }
        }

        /// <summary>
        /// Candidate columns for the single address column. IfWorldGeocoder fills it with the
        /// Fields list, and the analysis handler matches against their Name.
        /// </summary>
        [DataMember]
        public List<FieldInfo> ColumnsWithEmpty
        {
            get { return _columnsWithEmpty; }
            set { if (_columnsWithEmpty != value) { _columnsWithEmpty = value; OnPropertyChanged("ColumnsWithEmpty"); } }
        }

        /// <summary>
        /// True only while the analyze response handler assigns properties, so its CurrentCountry
        /// assignments do not start another analysis through the setter.
        /// </summary>
        bool isAnalyzeProcessing = false;

        [DataMember]
        public CountryCode CurrentCountry
        {
            get { return _currentCountry; }
            set
            {
                
                if (_currentCountry != value)
                {
                    _currentCountry = value;                    
                    // A different country chosen from outside reruns the analysis with that
                    // country as sourceCountry. Assignments made by the response handler skip the
                    // rerun because isAnalyzeProcessing is set.
                    if (!isAnalyzeProcessing)
                    {
                        PerformAnalysis(() => IsInitialized = true );
                    }                     
                    OnPropertyChanged("CurrentCountry");                    
                }
            }
        }

        /// <summary>
        /// Collapsed until IfWorldGeocoder finds a service description that lists country codes.
        /// </summary>
        [DataMember]
        public Visibility GlobalGeocoderUiVisibility
        {
            get { return _globalGeocoderUiVisibility; }
            set
            {
                if (_globalGeocoderUiVisibility != value)
                {
                    _globalGeocoderUiVisibility = value;
                    OnPropertyChanged("GlobalGeocoderUiVisibility");
                }
            }
        }

        /// <summary>
        /// True until the first request is built. It switches the request from a country hint to a
        /// fixed country, and it lets only the first response pick the country.
        /// </summary>
        bool isFirstAnalyze = true;
        [DataMember]
        public List<CountryCode> Countries
        {
            get { return _countries; }
            set { if (_countries != value) { _countries = value; OnPropertyChanged("Countries"); } }
        }

        /// <summary>
        /// Joins the field names with commas into one CSV header line; for example, fields Street
        /// and City give "Street,City". The loop adds a comma after every name and the Substring
        /// drops the last one.
        /// </summary>
        string getAnalyzeData()
        {
            string result = string.Empty;
            for (int i = 0; i < Fields.Count; i++)
            {       
                 result += Fields[i].Name + ",";
            }
          result=   result.Substring(0, result.Length - 1);
            return result;
        }

        /// <summary>
        /// Recomputed on every read, so it always reflects the current Fields.
        /// </summary>
        public string AnalyzeData
        {
            get { return getAnalyzeData(); }
        }

        /// <summary>
        /// Replaced as a whole by each successful analysis, with one locator field per standardized
        /// field name the service returned.
        /// </summary>
        [DataMember]
        public LocatorInfo LocatorInfo
        {
            get
            {
                return _locatorInfo;
            }
            set
            {
                if (_locatorInfo != value)
                {
                    _locatorInfo = value;
                    OnPropertyChanged("LocatorInfo");
                }
            }
        }


        /// <summary>
        /// Posts the field names to content/features/analyze and applies the answer. callback runs
        /// after the response is handled, whether it succeeded or failed, which is how callers
        /// restore IsInitialized.
        /// </summary>
        public void PerformAnalysis( Action callback)
        {           
            IsInitialized = false;                     
            string bodyAllData =AnalyzeData; 
                                                                                                                                        
            // send BodyAll to analyze                                                                                                                                                                     
            string sourceCountryParam = null;
            string sourceCountryValue = null;
            // The first request only hints "us" so the service can detect the country itself.
            // Later requests fix sourceCountry to the selected code when IsSingleCountry is set,
            // or to "world" otherwise. With IsSingleCountry set and no CurrentCountry, no value is
            // chosen and no country parameter is added.
            if (isFirstAnalyze)
            {
                sourceCountryParam = "sourceCountryHint";
                sourceCountryValue = "us";
            }
            else
            {
                sourceCountryParam = "sourceCountry";
                if (IsSingleCountry)
                {
                    if (CurrentCountry != null)
                    {
                        sourceCountryValue = CurrentCountry.Code;
                    }
                }
                else
                {
                    sourceCountryValue = "world";
                }
            }

            // Builds the analyzeParameters JSON without its closing brace; the doubled braces in
            // the format string are literal braces. The branch below supplies the brace. For
            // example, a later single-country request with code FR ends with
            // ,"sourceCountry":"fr"}.
            string analyzeParamsStr = string.Format(  "{{\"enableGlobalGeocoding\":true,\"locationType\":\"address\",\"sourceLocale\":\"{0}\",\"geocodeServiceUrl\":\"{1}\"", 
                sourceCountryValue, WorldGeocoderUrl);
            
            
            if (!string.IsNullOrEmpty(sourceCountryValue))
            {
                analyzeParamsStr += string.Format(",\"{0}\":\"{1}\"}}",sourceCountryParam, sourceCountryValue.ToLower());
            }
            else
            {
                analyzeParamsStr += "}";
            }
            // Form-encoded body: the JSON parameters go in as built, the field-name line is
            // URL-encoded, and the signed-in user's token goes in the token field.
            string bodyall = "f=json&filetype=csv&token=" + Miroren.Five20Environment.ArcGISOnline.User.Token + "&analyzeParameters=" +analyzeParamsStr + "&text=" + Utility.UrlEncode(bodyAllData);
                        
            string url = Miroren.Five20Environment.ArcGISOnline.UrlSecure+ "content/features/analyze"; ;
            // The flag is copied before it is cleared because the response handler runs later and
            // must know whether this request was the first. Clearing it here means a second call
            // made before the first answer arrives already sends sourceCountry.
            bool wasFirstAnalyze = isFirstAnalyze;
            isFirstAnalyze = false;
            if (!string.IsNullOrEmpty(Miroren.Five20Environment.ConfigurationUrls.ProxyServer) && !Miroren.Five20Environment.ArcGISOnlineConnetion.Contains("www.arcgis.com"))
                url = Miroren.Five20Environment.ConfigurationUrls.ProxyServer + "?" + url;            

            WebUtil.PostAsync(url, bodyall, Deployment.Current.Dispatcher,  resultStream =>
                                                                       {                                                                            
                                                                           var reader = new StreamReader(resultStream, Encoding.UTF8);                                                                           
                                                                           string analyzeResultStr = reader.ReadToEnd();
                                                                           var analyzeResult = AnalyzeResponse.FromJson(analyzeResultStr);
                                                                           // Set before any property is assigned so the
                                                                           // CurrentCountry setter does not start a nested
                                                                           // analysis. hasError stays true unless a parsed
                                                                           // response without an error object arrives.
                                                                           isAnalyzeProcessing = true;
                                                                           bool hasError = true;
                                                                           if (analyzeResult != null)
                                                                           {
                                                                               if (analyzeResult.Error != null)
                                                                               {
                                                                                   if (!string.IsNullOrEmpty(analyzeResult.Error.Message))
                                                                                   {
                                                                                       var errMsg = analyzeResult.Error.Message;
                                                                                       MessageBoxDialog.Show(errMsg, null, true);
                                                                                   }
                                                                                   else
                                                                                   {
                                                                                       string error = string.Format(StringResourcesManager.Instance.Get("AnalyzeErrorBody"), analyzeResult.Error.Code, analyzeResult.Error.Details);                                                                                       
                                                                                       MessageBoxDialog.Show(error, null, true);
                                                                                   }
                                                                               }
                                                                               else
                                                                               {
                                                                                   #region Geocoding
                                                                                   hasError = false;
                                                                                   // Only the answer to the first request decides the
                                                                                   // country. "world", in any case, turns off
                                                                                   // single-country mode. A code is looked up in
                                                                                   // Countries ignoring case, and an unknown code
                                                                                   // leaves CurrentCountry null with IsSingleCountry
                                                                                   // still true. An empty SourceCountry changes
                                                                                   // neither.
                                                                                   if (wasFirstAnalyze)
                                                                                   {
                                                                                       if (!string.IsNullOrEmpty(analyzeResult.Parameters.SourceCountry))
                                                                                       {
                                                                                           if (analyzeResult.Parameters.SourceCountry.Equals("world", StringComparison.OrdinalIgnoreCase))
                                                                                           {
                                                                                               IsSingleCountry = false;
                                                                                               CurrentCountry = null;
                                                                                           }
                                                                                           else
                                                                                           {
                                                                                               IsSingleCountry = true;
                                                                                               var resultCountry = Countries.FirstOrDefault(x => x.Code.Equals(analyzeResult.Parameters.SourceCountry, StringComparison.OrdinalIgnoreCase));
                                                                                               if (resultCountry != null)
                                                                                               {
                                                                                                   CurrentCountry = resultCountry;
                                                                                               }
                                                                                               else
                                                                                               {
                                                                                                   CurrentCountry = null;
                                                                                               }
                                                                                           }
                                                                                       }
                                                                                   }


                                                                                   bool isSingleTextFieldMapping = false;
                                                                                   string addressColumnName = null;
                                                                                   // A single-column layout is recognised only when the
                                                                                   // service reports a mix of data types and exactly
                                                                                   // one address field keyed "Address"; for example,
                                                                                   // {"Address": "Location"} gives addressColumnName
                                                                                   // "Location".
                                                                                   if (analyzeResult.Parameters.LocationType == PlaceNameLookup.LocationType.MixOfDataTypes &&
                                                                                       analyzeResult.Parameters.AddressFields != null && analyzeResult.Parameters.AddressFields.Count == 1)
                                                                                   {
                                                                                       foreach (var item in analyzeResult.Parameters.AddressFields)
                                                                                       {
                                                                                           if (item.Key.Equals("Address", StringComparison.OrdinalIgnoreCase))
                                                                                           {
                                                                                               isSingleTextFieldMapping = true;
                                                                                               addressColumnName = item.Value;
                                                                                               break;
                                                                                           }
                                                                                       }
                                                                                   }

                                                                                   // The reported column is matched by Name, the
                                                                                   // header that was sent, ignoring case. If no column matches,
                                                                                   // IsSingleColumn is still set to true and
                                                                                   // SingleColumn keeps its earlier value.
                                                                                   if (isSingleTextFieldMapping && !string.IsNullOrEmpty(addressColumnName))
                                                                                   {
                                                                                       IsSingleColumn = true;
                                                                                       var column = ColumnsWithEmpty.FirstOrDefault(c => c.Name.Equals(addressColumnName, StringComparison.OrdinalIgnoreCase));
                                                                                       if (column != null)
                                                                                       {
                                                                                           SingleColumn = column;

                                                                                       }

                                                                                   }
                                                                                   else
                                                                                   {
                                                                                       IsSingleColumn = false;
                                                                                       SingleColumn = null;

                                                                                   }
                                                                                   #endregion

                                                                                   // Each standardized field name becomes a locator
                                                                                   // field whose Name and Alias are both the mapped
                                                                                   // value. The new LocatorInfo replaces the old one
                                                                                   // even when its list is empty.
                                                                                   LocatorInfo locatorInfo = new LocatorInfo();
                                                                                   locatorInfo.LocatorAddressFields = new List<LocatorAddressField>();
                                                                                   if (analyzeResult.Parameters.StandardizedFieldNames != null && analyzeResult.Parameters.StandardizedFieldNames.Count > 0)
                                                                                   {
                                                                                       foreach (var mappedField in analyzeResult.Parameters.StandardizedFieldNames)
                                                                                       {
                                                                                           locatorInfo.LocatorAddressFields.Add(new LocatorAddressField()
                                                                                                                                    {
                                                                                                                                        Alias = mappedField.Value,
                                                                                                                                        Name = mappedField.Value
                                                                                                                                    });
                                                                                       }
                                                                                   }
                                                                                   LocatorInfo = locatorInfo;
                                                                                    
                                                                               }

                                                                           }
                   
                                                                           // On a response that is unparsed or carries an
                                                                           // error, the country and column choices are reset.
                                                                           // Setting CurrentCountry to null here does not rerun
                                                                           // the analysis because isAnalyzeProcessing is still
                                                                           // true.
                                                                           if (hasError)
                                                                           {
                                                                               IsSingleCountry = false;
                                                                               CurrentCountry = null;
                                                                               IsSingleColumn = false;
                                                                               SingleColumn = null;                                                                                                                                                                                             
                                                                           }                                                                          
                                                                           // Cleared before the callback so later
                                                                           // CurrentCountry changes start analyses again; the
                                                                           // callback is reached on every path of the handler.
                                                                           isAnalyzeProcessing = false;
                                                                           callback();
                                                                       }
                                                                       ) ;
                 }

        /// <summary>
        /// Reads the service description at serviceUrl?f=json. A request error, or a description
        /// without country codes, hides the global geocoder UI and turns single-column mode off.
        /// Otherwise the country list is loaded, the selections reset to multi-country with
        /// single-column mode, and the first analysis starts.
        /// </summary>
        public void IfWorldGeocoder(string serviceUrl)
        {
            string urlStr = string.Format("{0}?f=json", serviceUrl);
            WebUtil.OpenReadAsync(new Uri(urlStr), null, (s, e) =>
                                                             {
                                                                 if (e.Error != null)
                                                                 {
                                                                     GlobalGeocoderUiVisibility = Visibility.Collapsed;
                                                                     IsSingleColumn = false;
                                                                     return;
                                                                 }
                                                                 var info = WebUtil.ReadObject<GeocodeServiceInfo>(e.Result);
                                                                 if (info == null || info.CountryCodes == null)
                                                                 {
                                                                     GlobalGeocoderUiVisibility = Visibility.Collapsed;
                                                                     IsSingleColumn = false;
                                                                 }
                                                                 else
                                                                 {
                                                                     GlobalGeocoderUiVisibility = Visibility.Visible;                                                                     
                                                                     Countries = CountryCodeHelper.GetCountriesList();
                                                                     CurrentCountry = null;
                                                                     // ColumnsWithEmpty now refers to the same list
                                                                     // instance as Fields.
                                                                     ColumnsWithEmpty = Fields;
                                                                     IsSingleCountry = false;
                                                                     IsSingleColumn = true;
                                                                     PerformAnalysis(() => IsInitialized = true);
                                                                 }
                                                             }
                );                    
        }

        private List<FieldInfo> _fields = new List<FieldInfo>();
        private GeocodeWorkflowAssociationData _geocodeWorkflowAssociationData = new GeocodeWorkflowAssociationData();
        private LocationFieldConfiguration _fieldConf = new LocationFieldConfiguration();
        private string _userName = "";
   


        private string _signInError;
        private bool _isSignedIn =false;

        private string _worldGeocoderUrl;
        
        private bool _isSingleCountry = true;
       
        private bool _isSingleColumn = false;
        private FieldInfo _singleColumn;
        private List<FieldInfo> _columnsWithEmpty;
        
        private CountryCode _currentCountry;
        private List<CountryCode> _countries;
        private LocatorInfo _locatorInfo;
        
        private Visibility _globalGeocoderUiVisibility = Visibility.Collapsed;

    }
}
