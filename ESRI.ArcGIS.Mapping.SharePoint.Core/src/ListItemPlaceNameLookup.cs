/*
 * Works out where a SharePoint list item is on a map and writes the result back to the item.
 * LookupAndUpdateListItem first stores the joined address text in the location column. It then
 * runs FindPlace, which builds one LookupItem from the mapped address fields and sends it to one
 * of two lookup helpers. One helper uses a token and the other is the hosted helper. A found
 * geometry goes to a callback that serializes it into the list's shape column, and the item is
 * then enriched through GeoEnrichmentSharePointHelper. The configuration, item and site set in the
 * constructor are shared by every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{

    /// <summary>
    /// Class to find the location based on the configuration of the field and the fields in the list item provided
    /// </summary>
    public class ListItemPlaceNameLookup
    {
        /// <summary>
        /// Item read for address values and written with location, shape, editor and enrichment
        /// data.
        /// </summary>
        private readonly SPListItem listItem;
        private readonly ILocationOnMapCustomField locationField;
        private string currentLocationData;
        /// <summary>
        /// Taken from the location field in the constructor, and null when that field is null;
        /// every lookup step reads from it.
        /// </summary>
        public LocationFieldConfiguration configuration;
        /// <summary>
        /// Value of the concatenated string that represents the address fields in the list item
        /// </summary>
        public string CurrentLocationData
        {
            get
            {
                // The joined text is built once and cached, so later changes to the item's fields
                // are not seen. It stays null while the item, configuration or mapping is missing.
                if (currentLocationData == null && listItem != null && configuration != null && configuration.AddressFieldsMapping != null)
                {
                    // Joins the item's values for each mapped field in mapping order, separated by
                    // commas. For example, "1 Main St" and "Springfield" give "1 Main
                    // St,Springfield".
                    currentLocationData = string.Join(",", configuration.AddressFieldsMapping.Select(p => SharepointUtils.GetFieldValueForListItem(listItem, p.Value))
                        .ToArray());
                }

                return currentLocationData;
            }
        }

        /// <summary>
        /// Constructor that takes the list item to find the values for and the LocationField that provides the configuration
        /// </summary>
        /// <param name="listItem">The list item for which fields' values have to be calculated</param>
        /// <param name="locationField">The location field that provides the configuration for the find task</param>
        /// <param name="site">The SharePoint site</param>
        public ListItemPlaceNameLookup(SPListItem listItem, ILocationOnMapCustomField locationField, SPSite site)
        {
            this.locationField = locationField;
            this.listItem = listItem;
            // A null location field leaves configuration null, so CurrentLocationData stays null
            // and FindPlace returns without a lookup.
            configuration = this.locationField != null ? this.locationField.LocationFieldConfiguration : null;
            this.site = site;
        }

        /// <summary>
        /// Passed to TokenProvider when a token is needed for a custom lookup source.
        /// </summary>
        public SPSite site;
        /// <summary>
        /// Call the FindTask with the configuration and then populate the fields of the event handler that has to be set when the 
        /// task is complete
        /// </summary>
        public void LookupAndUpdateListItem(out LocationOnMapColumnValue locationOnMapColumnValue)
        {
            // Without an item or a location field there is nothing to geocode or write to, so the
            // out value is null.
            if (listItem == null || locationField == null)
            {
                locationOnMapColumnValue = null;
                return;
            }

            // Saves the address being geocoded before the lookup, so this column is updated even
            // if the lookup later throws.
            locationOnMapColumnValue = new LocationOnMapColumnValue { LastGeocodedAddress = CurrentLocationData };
            listItem[locationField.Id] = JsonSerializer.Serialize(locationOnMapColumnValue);
            listItem.Update();

            // With no shape column there is nowhere to store a geometry, so the lookup is skipped
            // entirely.
            var field = listItem.ParentList.GetShapeColumn();

            if (field != null)
            {
                // Runs only when a geometry is found. It writes the serialized geometry and, if a
                // request context with a current user exists, sets that user as the editor. It
                // then saves the item a second time.
                FindPlace(json =>
                {
                    listItem[field.Id] = json;
                    if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
                    {
                        listItem[SPBuiltInFieldId.Editor] = SPContext.Current.Web.CurrentUser.ID;
                    }
                    listItem.Update();

                });
            }
        }

        /// <summary>
        /// Performs the find with the configuration and the token that you have passed. This function is called twice, first with the
        /// server token and then with the user token
        /// </summary>
        /// <param name="lookupItem">Encapsulates the lookup record with id and lookup values</param>
        /// <param name="token">Token used to perform the find</param>
        /// <param name="callback">Callback action</param>
        private void PerformFind(LookupItem lookupItem, string token, Action<string> callback)
        {
            // The helper is built from the configured source, the lookup field names with their
            // types, and the ids of the output fields to bring back.
            var helper = new FeatureLayerLookupHelper(configuration.PlaceNameLookupInfo.Source, configuration.PlaceNameLookupInfo.Fields.ToDictionary(k => k.Name, v => v.Type),
                configuration.PlaceNameLookupInfo.Fields.Select(p => p.Name).ToArray(),
                configuration.PlaceNameLookupInfo.OutFields.Select(p => p.Id).ToArray());
            helper.DoLookup(new[] { lookupItem }, token,
                            graphic =>
                            {
                                if (graphic != null && graphic.Geometry != null)
                                {
                                    // The shape is written through the callback before
                                    // geo-enrichment and the copying of lookup attributes onto the
                                    // item.
                                    callback(JavaScriptGeometrySerializer.Serialize(graphic.Geometry));
                                    GeoEnrichListItem(listItem, graphic.Geometry);
                                    try
                                    {
                                        GeoEnrichmentSharePointHelper.EnrichDataWithLookupAttributes(listItem, configuration.PlaceNameLookupInfo.OutFields, graphic.Attributes);
                                    }
                                    catch (Exception e)
                                    {
                                        throw new Exception(e.Message);
                                    }

                                }
                                else
                                {
                                    // A missing graphic or geometry is reported as an exception
                                    // rather than leaving the shape column unchanged.
                                    throw new Exception(Strings.CustomLocationEmptyGeometryError);
                                }

                            });
        }

        /// <summary>
        /// Performs the find for a layer using the helper class
        /// </summary>
        /// <param name="callback">Callback action</param>
        private void FindPlace(Action<string> callback)
        {
            // Without lookup fields no LookupItem can be built, so no geometry is written.
            if (configuration == null || configuration.PlaceNameLookupInfo == null || configuration.PlaceNameLookupInfo.Fields == null) return;


            var lookupItem = new LookupItem { LookupValues = new Dictionary<string, object>() };
            foreach (string field in configuration.PlaceNameLookupInfo.Fields.Select(p => p.Name))
            {
                string value;
                // Mapping keys are lookup field names and values are list field names. A lookup
                // field with no mapping, or one mapped to a field the list lacks, is sent as an
                // empty string.
                if (configuration.AddressFieldsMapping.TryGetValue(field, out value) && listItem.Fields.ContainsField(value))
                {
                    lookupItem.LookupValues[field] = Convert.ToString(listItem[value]);
                }
                else
                {
                    lookupItem.LookupValues[field] = string.Empty;
                }
            }

            // Sources that start with "http" and are marked custom go through the token-based
            // feature layer lookup. Every other source goes to the hosted helper.
            if (configuration.PlaceNameLookupInfo.Source.StartsWith("http") && configuration.PlaceNameLookupInfo.IsCustom)
            {
                try
                {
                    // The server token is tried first; an empty token counts as a failure.
                    string serverToken = TokenProvider.GetServerToken(site, configuration.PlaceNameLookupInfo.Source, PermissionsLevel.Workflow, false);
                    if (string.IsNullOrEmpty(serverToken))
                        throw new Exception(Strings.NullServerToken);
                    PerformFind(lookupItem, serverToken, callback);
                }
                catch (Exception e)
                {
                    // Any failure in the try block, including one thrown by the lookup itself,
                    // leads to a second attempt with the token fetched with the last argument set
                    // to true. If that token is empty too, the first exception is thrown again.
                    string userToken = TokenProvider.GetServerToken(site, configuration.PlaceNameLookupInfo.Source,
                                                      PermissionsLevel.Workflow, true);
                    if (string.IsNullOrEmpty(userToken))
                        throw e;
                    PerformFind(lookupItem, userToken, callback);
                }
            }
            else
            {
                var helper = new HostedPlaceNameLookupHelper(configuration.PlaceNameLookupInfo.Source,
                                                             configuration.PlaceNameLookupInfo.Fields.
                                                                 Select(p => p.Name),
                                                             null, null);
                helper.DoLookup(new[] { lookupItem }, featureSetJSON =>
                {
                    // The response text must contain "spatialReference"; otherwise it is treated
                    // as having no geometry and an exception is thrown.
                    if (featureSetJSON != null && featureSetJSON.Contains("spatialReference"))
                    {
                        var featureSet = FeatureSet.FromJson(featureSetJSON);
                        if (featureSet != null && featureSet.Features != null)
                            foreach (var graphic in featureSet.Features)
                            {
                                // Only the feature whose FID attribute equals the LookupItem's Id
                                // is used.
                                if (lookupItem.Id == (int)graphic.Attributes["FID"])
                                {
                                    if (graphic.Geometry != null)
                                    {
                                        callback(JavaScriptGeometrySerializer.Serialize(graphic.Geometry));
                                        try
                                        {
                                            GeoEnrichListItem(listItem, graphic.Geometry);
                                        }
                                        catch (Exception e)
                                        {
                                            throw new Exception(e.Message);
                                        }
                                    }
                                    // Stops at the first matching feature even when its geometry
                                    // is null, in which case nothing is written.
                                    break;
                                }
                            }
                    }
                    else
                    {
                        throw new Exception(Strings.HostedPlaceEmptyGeometryError);
                    }
                }, () => { throw new Exception(Strings.PlaceNameLookUpErrorOccuredMessage); });
            }
        }

        /// <summary>
        /// Adds geometry-based data to the item only on lists that are not marked as connected
        /// lists and that have a DataEnrichParameter root-folder property. Failures are rethrown
        /// with a user-facing message.
        /// </summary>
        private void GeoEnrichListItem(SPListItem listitem, Geometry geometry)
        {
            try
            {
                if (listItem.ParentList.GetRootFolderProperty("ListType") == null || (string)listItem.ParentList.GetRootFolderProperty("ListType") != "ConnectedList")
                {
                    if (listItem.ParentList.GetRootFolderProperty("DataEnrichParameter") != null)
                        GeoEnrichmentSharePointHelper.EnrichDataWithGeometry(listItem, geometry);
                }
            }
            catch (Exception ex)
            {
                // An error message containing this code is mapped to its own dedicated message
                // instead of the general enrichment failure text.
                if (ex.Message.Contains("110004"))
                {
                    throw new Exception(Strings.SourceConturyNotCoveredMessage);
                }
                throw new Exception(string.Format("{0} {1}", Strings.DataEnrichmentFailMessage, ex.Message));
            }
        }
    }
}
