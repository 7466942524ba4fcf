/*
 * Geocodes one SharePoint list item. GetAddressForItem and GeocodeListItem both build locator
 * parameters from the item's mapped address fields. GeocodeListItem sends those parameters to the
 * ArcGIS locator and projects the candidates into GCSSpatialReference when they arrive in another
 * reference. It then passes them to updateListItemWithLocatorCandidates, which stores every
 * candidate plus a best match as JSON in the list's location field, writes the match's X and Y
 * into the shape columns, and may enrich the item. AGOLWebRequestUtility supplies the request
 * creator registered for the locator URL, so every locator request carries forStorage=true and a
 * fixed Referer.
 */
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TokenProvider = ESRI.ArcGIS.Mapping.SharePoint.Core.Security.TokenProvider;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    #region SharePointListItemGeocoder

    /// <summary>
    /// Holds no instance state; every method works only on the item and configuration passed in.
    /// </summary>
    public class SharePointListItemGeocoder
    {
        /// <summary>
        /// SPException error code that the save step in updateListItemWithLocatorCandidates does
        /// not rethrow: when it is caught, the method falls through and returns null.
        /// </summary>
        private const int IdempotencyItemMismatchErrorCode = -2130575305;

        #region public methods

        /// <summary>
        /// Returns the comma-joined address text that GeocodeListItem would send, without calling
        /// the locator, or null when the item, configuration or LocatorInfo is null. For mapped
        /// values "1 Main St " and "Springfield" the result is "1 Main St,Springfield".
        /// </summary>
        public string GetAddressForItem(SPListItem listItem, LocationFieldConfiguration configuration)
        {
            if (listItem == null || configuration == null || configuration.LocatorInfo == null)
            {
                return null;
            }

            string address = null; 
            // Only the out address is kept; the returned parameters object is not needed here.
            getAddressToLocationParametersForListItem(listItem, configuration, out address);

            return address;
        }

        /// <summary>
        /// Returns null when an input is missing, when the locator gives no list, when candidates
        /// need projecting but no GeometryServiceUrl is set, or when the save step produces
        /// nothing. totalAddressCandidates is the raw count before projection. An empty candidate
        /// list reaches updateListItemWithLocatorCandidates, which throws.
        /// </summary>
        public LocationOnMapColumnValue GeocodeListItem(SPListItem listItem, LocationFieldConfiguration configuration, out int totalAddressCandidates, out string address)
        {
            // The list is resolved before the null check, so a null item yields a null list
            // instead of an exception.
            SPList list = listItem != null ? listItem.ParentList : null;
            totalAddressCandidates = 0;
            address = null;

            if (listItem == null || configuration == null || configuration.LocatorInfo == null)
            {
                return null;
            }

           // Routes every WebRequest.Create for URIs starting with the locator URL through
           // MyHttpRequestCreator. The registration is AppDomain-wide and is repeated on each
           // call; RegisterPrefix returns false for an already registered prefix instead of
           // replacing it.
           System.Net.WebRequest.RegisterPrefix(configuration.LocatorInfo.Url, AGOLWebRequestUtility.AGOLWebRequestCreator);

            List<AddressCandidate> addresses = null;
            var locator = new Locator
            {
                Url = configuration.LocatorInfo.Url
            };
            var parameters = getAddressToLocationParametersForListItem(listItem, configuration, out address);
            // Asks the locator for output in GCSSpatialReference, so projection is needed only
            // when it answers in another reference.
            parameters.OutSpatialReference = SPConstants.GCSSpatialReference;

            try
            {
                // The first attempt calls GetToken with false. Any exception from getting the
                // token or from geocoding moves to the catch, which retries once with true. A
                // failure of that second AddressToLocations call propagates.
                locator.Token = TokenProvider.GetToken(list.ParentWeb.Site, PermissionsLevel.Workflow, false);
                addresses = locator.AddressToLocations(parameters);
            }
            catch
            {
                var token = TokenProvider.GetToken(list.ParentWeb.Site, PermissionsLevel.Workflow, true);
                // A null or empty token on the retry ends the call with TokenGenerationFailed
                // instead of geocoding without a token.
                if (string.IsNullOrEmpty(token))
                {
                    throw new Exception(Strings.TokenGenerationFailed);
                }

                locator.Token = token;
                addresses = locator.AddressToLocations(parameters);
            }

            if (addresses != null)
            {
                totalAddressCandidates = addresses.Count;

                // Projection runs only when the first located candidate is outside
                // GCSSpatialReference and at least one candidate exists. An empty list skips this
                // block and fails later in updateListItemWithLocatorCandidates.
                if (!IsGCSSpecialReference(addresses) && totalAddressCandidates > 0)
                {
                    if (string.IsNullOrEmpty(configuration.GeometryServiceUrl))
                    {
                        // Without a geometry service the candidates cannot be projected, so the
                        // item is left untouched, although totalAddressCandidates already holds
                        // the count.
                        return null;
                    }
                    else
                    {
                        var helper = new Mapping.Core.GeometryServiceOperationHelper(configuration.GeometryServiceUrl);
                        foreach (var address2 in addresses)
                        {
                            // Candidates without a spatial reference are given the locator's
                            // configured one, or GCSSpatialReference as a fallback, so the
                            // projection has a source system.
                            if (address2.Location != null && address2.Location.SpatialReference == null)
                            {
                                if (configuration.LocatorInfo.SpatialReference != null) {
                                    address2.Location.SpatialReference = configuration.LocatorInfo.SpatialReference;
                                } else {
                                    address2.Location.SpatialReference = SPConstants.GCSSpatialReference;
                                }
                            }
                        }
                        addresses = helper.ProjectAddressCandidates(addresses, SPConstants.GCSSpatialReference);
                    }
                }

                return updateListItemWithLocatorCandidates(listItem, addresses, address);
            }

            return null;
        }
        #endregion public methods

        #region Helper methods

        /// <summary>
        /// Decides from the first candidate that has a Location: the result is true only when that
        /// candidate's spatial reference equals GCSSpatialReference. Later candidates are not
        /// checked, and an empty or unlocated list gives false.
        /// </summary>
        private bool IsGCSSpecialReference(List<AddressCandidate> candidates) {
            foreach (var candidate in candidates) {
                if (candidate.Location != null) {
                    return candidate.Location.SpatialReference != null && candidate.Location.SpatialReference.Equals(SPConstants.GCSSpatialReference);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the stored value only when the shape columns exist or are created. It returns
        /// null when the list has no location field or configuration, when
        /// EnsureShapeColumnsForListExist fails, or when the IdempotencyItemMismatchErrorCode error
        /// is caught. An empty candidate list throws AddressMatchingEmptyGeometryError.
        /// </summary>
        private LocationOnMapColumnValue updateListItemWithLocatorCandidates(SPListItem listItem, List<AddressCandidate> candidates, string address)
        {
            if (listItem == null || candidates == null || listItem.ParentList == null)
            {
                return null;
            }

            if (candidates.Count > 0)
            {
                ILocationOnMapCustomField locOnMapCustomField = null;
                var list = listItem.ParentList;
                if (list != null)
                {
                    // The list's first field whose type name is LocationOnMapCustomFieldTypeName
                    // receives the candidates. Its own LocatorInfo then picks the best match, not
                    // the configuration given to GeocodeListItem.
                    locOnMapCustomField = SharepointUtils.GetFirstFieldOfTypeName(list, SPConstants.LocationOnMapCustomFieldTypeName) as ILocationOnMapCustomField;
                    if (locOnMapCustomField != null && locOnMapCustomField.LocationFieldConfiguration != null)
                    {
                        LocationOnMapColumnValue locValue = new LocationOnMapColumnValue() { AddressCandidates = new List<AddressCandidateExtension>(), LastGeocodedAddress = address };
                        foreach (var candidate in candidates)
                        {
                            locValue.AddressCandidates.Add(new AddressCandidateExtension(candidate));
                        }
                        var selectedCandidate = getBestMatchCandidate(candidates, locOnMapCustomField.LocationFieldConfiguration.LocatorInfo);
                        locValue.SelectedCandidate = new AddressCandidateExtension(selectedCandidate);

                        try
                        {
                            var localtionValueStr = listItem[locOnMapCustomField.Id];
                            // The JSON is saved with its own Update before the coordinate columns
                            // are touched, so a later failure still leaves the candidates stored.
                            listItem[locOnMapCustomField.Id] = Mapping.Core.JsonSerializer.Serialize<LocationOnMapColumnValue>(locValue);
                            listItem.Update();
                            if (locOnMapCustomField.LocationFieldConfiguration.CoordinateFieldsMapping == null)
                            {
                                // Gives EnsureShapeColumnsForListExist a mapping to read when the
                                // field's configuration has none.
                                locOnMapCustomField.LocationFieldConfiguration.CoordinateFieldsMapping = new CoordinateFieldsMapping();
                            }

                            string x = null;
                            string y = null;
                            bool shapeXIsText = false;
                            bool shapeYIsText = false;

                            // Reports the X and Y column names and whether each is a text column.
                            // When it returns false, nothing more is written and null is returned.
                            if (SharepointUtils.EnsureShapeColumnsForListExist(listItem.ParentList, locOnMapCustomField.LocationFieldConfiguration, out x, out y, out shapeXIsText, out shapeYIsText))
                            {
                                if (selectedCandidate != null && selectedCandidate.Location != null)
                                {
                                    this.updateListItemForCoordinateCols(listItem, x, y, shapeXIsText, shapeYIsText, 
                                        selectedCandidate.Location.X, selectedCandidate.Location.Y, string.Format("{0}%", selectedCandidate.Score));
                                }

                                return locValue;
                            }
                        }
                        catch (SPException ex)
                        {
                            // Only IdempotencyItemMismatchErrorCode is absorbed, which leads to
                            // the final null. Other SPExceptions are rethrown, and non-SP
                            // exceptions, such as the enrichment failure, are not caught here.
                            if (ex.ErrorCode != IdempotencyItemMismatchErrorCode)
                            {
                                throw ex;
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception(Strings.AddressMatchingEmptyGeometryError);
            }
            return null;
        }

        /// <summary>
        /// Stores x and y as text or as numbers to suit each column's type, stamps the current user
        /// as Editor when one exists, and saves. It then geo-enriches lists not marked
        /// ConnectedList. On a text column x.ToString() follows the current culture, so -117.5 may
        /// be stored as "-117,5".
        /// </summary>
        private void updateListItemForCoordinateCols(SPListItem listItem, string xCol, string yCol, 
            bool shapeXIsText, bool shapeYIsText, double x, double y, string score)
        {
            if (shapeXIsText)
            {
                listItem[xCol] = x.ToString();
            }
            else
            {
                listItem[xCol] = x;
            }

            if (shapeYIsText)
            {
                listItem[yCol] = y.ToString();
            }
            else
            {
                listItem[yCol] = y;
            }

            // Outside a request context, for example in a workflow, SPContext.Current is null and
            // Editor is not set here.
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                listItem[SPBuiltInFieldId.Editor] = SPContext.Current.Web.CurrentUser.ID;
            }
            listItem.Update();

            try
            {
                // A ListType root folder value of "ConnectedList" skips enrichment and the second
                // Update entirely.
                var listType = listItem.ParentList.GetRootFolderProperty(SPConstants.ListType);
                if (listType == null || (string)listType != "ConnectedList")
                {
                    // Enrichment runs only when the list has a DataEnrichParameter root folder
                    // property. The point uses the same x and y that were just written, in
                    // GCSSpatialReference.
                    var dataEnrichParameter = listItem.ParentList.GetRootFolderProperty(SPConstants.DataEnrichParameter);
                    if (dataEnrichParameter != null)
                    {
                        GeoEnrichmentSharePointHelper.EnrichDataWithGeometry(listItem, new MapPoint(x, y, SPConstants.GCSSpatialReference));
                    }

                    listItem.Update();
                }    
            }
            catch (Exception ex)
            {
                // Any failure in this block, including the property reads and Update, surfaces as
                // one Exception whose text is DataEnrichmentFailMessage followed by the inner
                // message.
                throw new Exception(string.Format("{0} {1}", Strings.DataEnrichmentFailMessage, ex.Message));
            }
        }

        /// <summary>
        /// A Single locator takes the first candidate. Any other type, including a null info, takes
        /// the highest Score, and ties keep the earlier candidate because the comparison is strict:
        /// scores 80, 95, 95 pick the second. A null or empty list returns null.
        /// </summary>
        private AddressCandidate getBestMatchCandidate(List<AddressCandidate> candidates, LocatorInfo info)
        {
            AddressCandidate locationToAssign = null;

            // Get single result from non-composite locator.
            if (info != null && info.LocatorType == LocatorType.Single)
            {
                if (candidates != null && candidates.Count > 0)
                {
                    locationToAssign = candidates[0];
                }
            }
            else // Get result with best match from composite locator.
            {
                if (candidates != null && candidates.Count > 0)
                {
                    locationToAssign = candidates[0];
                    foreach (var candidate in candidates)
                    {
                        if (candidate.Score > locationToAssign.Score)
                        {
                            locationToAssign = candidate;
                        }
                    }
                }
            }

            return locationToAssign;
        }

        /// <summary>
        /// Each mapping key is the locator's address field name and each value the list field to
        /// read. Pairs whose key is SPConstants.None or whose value is empty are skipped, as are
        /// fields without a value. Values go untrimmed into parameters.Address, but trimmed into
        /// the address text.
        /// </summary>
        private AddressToLocationsParameters getAddressToLocationParametersForListItem(SPListItem sPListItem, LocationFieldConfiguration configuration, out string address)
        {
            StringBuilder sb = new StringBuilder();
            AddressToLocationsParameters parameters = new AddressToLocationsParameters();
            foreach (KeyValuePair<string, string> pair in configuration.AddressFieldsMapping)
            {
                if (pair.Key == SPConstants.None || string.IsNullOrEmpty(pair.Value))
                {
                    continue;
                }

                string fieldValue = getFieldValueForListItem(sPListItem, pair.Value);
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    sb.AppendFormat("{0},", fieldValue.TrimEnd());
                    parameters.Address.Add(pair.Key, fieldValue);
                }
            }

            address = sb.ToString();
            if (address.Length > 0)
            {
                // Drops the trailing comma. When no field produced a value, address stays an empty
                // string.
                address = address.Remove(address.Length - 1);
            }
            return parameters;
        }

        /// <summary>
        /// Returns the field value as a string, or null when the item is null, lacks the field, or
        /// the read throws. Non-Note fields are looked up by the given name and then read by their
        /// InternalName.
        /// </summary>
        internal static string getFieldValueForListItem(SPListItem spListItem, string fieldName)
        {
            if (spListItem == null)
            {
                return null;
            }

            if (!spListItem.Fields.ContainsField(fieldName))
            {
                return null;
            }

            object fieldValue = null;

            try
            {
                SPField field = spListItem.Fields.GetField(fieldName);

                if (field == null)
                {
                    return null;
                }

                if (field.Type == SPFieldType.Note)
                {
                    // Geocoder doesn't need raw html.
                    // We should associate the rich text field with its rendered text, not html raw value.
                    fieldValue = field.GetFieldValueAsText(spListItem[fieldName]);
                }
                else
                {
                    fieldValue = spListItem[field.InternalName];
                }
            }
            catch
            {
                // ignore the field if its value cannot be read
            }

            if (fieldValue == null)
            {
                return null;
            }

            // Non-string values come back in their ToString form; a number 98101 becomes "98101".
            return fieldValue.ToString();
        }

        /// <summary>
        /// Builds comma-joined text in the fixed order Address, City, State, Zip, Zip4, Country. A
        /// key with no mapping, or one mapped to SPConstants.None, falls back to a list field named
        /// after the key. Empty values are skipped, so City "Austin" and State "TX" alone give
        /// "Austin,TX". Values are not trimmed.
        /// </summary>
        private string getAddressForBingLocator(SPListItem item, Dictionary<string, string> addressMapping)
        {
            if (item == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            var addrKeys = new List<string> { "Address", "City", "State", "Zip", "Zip4", "Country" };
            foreach (var key in addrKeys)
            {
                string listFieldName = null;
                string fieldValue = null; 
                if (addressMapping != null && addressMapping.TryGetValue(key, out listFieldName) && listFieldName != SPConstants.None)
                {
                    fieldValue = getFieldValueForListItem(item, listFieldName);
                }

                // Empty string field name means SPListItem doesn't have matched field, so the key itself is used as the field name.
                if (string.IsNullOrEmpty(listFieldName) || listFieldName == SPConstants.None)
                {
                    fieldValue = getFieldValueForListItem(item, key);
                }

                if (string.IsNullOrEmpty(fieldValue))
                {
                    continue;
                }

                sb.AppendFormat("{0},", fieldValue);
            }

            string address = sb.ToString();
            if (address.Length > 0)
            {
                address = address.Remove(address.Length - 1);
            }

            return address;
        }
        #endregion Helper methods
    }
    #endregion SharePointListItemGeocoder

    public static class AGOLWebRequestUtility
    {
        private static System.Net.IWebRequestCreate agolWebRequestCreator;
        /// <summary>
        /// Creates one stateless MyHttpRequestCreator on first access and returns that cached
        /// instance afterwards.
        /// </summary>
        public static System.Net.IWebRequestCreate AGOLWebRequestCreator
        {
            get
            {
                if (agolWebRequestCreator == null)
                {
                    agolWebRequestCreator = new MyHttpRequestCreator();
                }
                return agolWebRequestCreator;
            }
        }

        private class MyHttpRequestCreator : System.Net.IWebRequestCreate
        {
            #region IWebRequestCreate Members
            /// <summary>
            /// Appends forStorage=true to the query, so "?f=json&amp;token=abc" becomes
            /// "f=json&amp;token=abc&amp;forStorage=true". The request is then built through
            /// HttpWebRequest's non-public (Uri, ServicePoint) constructor, because
            /// WebRequest.Create would re-enter this creator for the same prefix.
            /// </summary>
            public System.Net.WebRequest Create(Uri uri)
            {
                var builder = new UriBuilder(uri);
                var query = builder.Query;
                System.Collections.Specialized.NameValueCollection param = null;
                if (query != null && query.Length > 1)
                {
                    param = System.Web.HttpUtility.ParseQueryString(query);
                }
                else
                {
                    param = new System.Collections.Specialized.NameValueCollection();
                }
                param.Add("forStorage", "true");
                if (param.AllKeys.Contains(null))
                {
                    // sometimes Query's key will be null, e.g. "?f=json&token=..."
                    // but it should has no key, NameValueCollection will add "null" key for it.
                    // we should remove this "null" key, or ToString() will generate "null=" in the query.
                    param.Remove(null);
                }
                // The collection's ToString form-encodes keys and values, writing spaces as '+'
                // and a literal '+' as %2b, so each '+' is turned into %20 here.
                builder.Query = param.ToString().Replace("+", "%20");

                var ctor = typeof(System.Net.HttpWebRequest).GetConstructor(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                    null,
                    new Type[] { typeof(Uri), typeof(System.Net.ServicePoint) },
                    null);
                // Mono's HttpWebRequest has no (Uri, ServicePoint) constructor; its (Uri) one builds the same request.
                var args = ctor != null ? new object[] { builder.Uri, null } : new object[] { builder.Uri };
                ctor = ctor ?? typeof(System.Net.HttpWebRequest).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Uri) }, null);

                var req = (ctor.Invoke(args)) as System.Net.HttpWebRequest;
                if (req != null) {
                    // Set referer in case cross site scripting block is turned on.
                    req.Referer = SPConstants.ESRI_MAPS_FOR_SHAREPOINT_REFERER;
                }
                return req;
            }
            #endregion
        }
    }
}
