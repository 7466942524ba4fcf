/*
 * Finds the features of a feature service that match a batch of lookup items, where each item is a
 * set of attribute-name-to-value pairs. DoLookup asks CreateWhereClause for one where clause that
 * covers every item, runs a single synchronous query, and then pairs each item with the first
 * returned feature whose attributes equal its values. Results reach the caller only through
 * onComplete: once per item in item order, or once with null when nothing comes back.
 */
namespace ESRI.ArcGIS.Mapping.PlaceNameLookup
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Tasks;
    using System.Globalization;
    using System.Text.RegularExpressions;

    public class FeatureLayerLookupHelper
    {
        string url;
        string[] fields;
        string[] outFields;
        /// <summary>
        /// Maps a field name to its type. The value "number" makes CreateWhereClause write that
        /// field's values unquoted, and every lookup key must appear here or the indexer throws.
        /// </summary>
        IDictionary<string, string> fieldTypes;

        public FeatureLayerLookupHelper(string url, IDictionary<string, string> fieldTypes, string[] fields, string[] outFields)
        {
            this.fieldTypes = fieldTypes;
            this.url = url;
            this.fields = fields;
            this.outFields = outFields;
        }

        public void DoLookup(LookupItem[] lookupItems, string token, Action<Graphic> onComplete)
        {
            QueryTask qTask = new QueryTask(url) { Token = token };

            // For URLs on an arcgis.com host, string literals are written as N'...' rather than
            // '...'.
            var whereClause = CreateWhereClause(lookupItems, isAGOL: Regex.IsMatch(url, @"http(s)?://.*\.arcgis\.com"));

            // Execute query against the feature layer.
            var q = new Query
            {
                Where = whereClause,
                OutSpatialReference = new SpatialReference(4326),
                ReturnGeometry = true,
                OutFields = new OutFields()
            };
            // The lookup fields are requested along with the output fields, so their values come
            // back for the comparison below.
            foreach (var field in outFields)
                q.OutFields.Add(field);
            foreach (var field in fields)
                q.OutFields.Add(field);
            try
            {
                var fs = qTask.Execute(q);
                if (fs != null && fs.Features != null)
                {
                    if (fs.Features.Count > 0)
                    {
                        // The where clause ANDs one IN list per field, so it can also admit mixes
                        // such as City Paris with Country IT when the items were Paris/FR and
                        // Rome/IT. Each item is therefore checked again against every feature
                        // here.
                        foreach (var lookupItem in lookupItems)
                        {
                            Graphic matchedFeature = null;
                            foreach (var feature in fs.Features)
                            {
                                var match = true;
                                foreach (var attrName in lookupItem.LookupValues.Keys)
                                {
                                    // Both sides are converted with the invariant culture, trimmed
                                    // and compared ordinally without case, so " paris" matches
                                    // "PARIS". Two nulls also count as equal.
                                    var s1 = System.Convert.ToString(lookupItem.LookupValues[attrName], CultureInfo.InvariantCulture);
                                    var s2 = System.Convert.ToString(feature.Attributes[attrName], CultureInfo.InvariantCulture);
                                    if (s1 != null) s1 = s1.Trim();
                                    if (s2 != null) s2 = s2.Trim();
                                    match &= string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
                                    if (!match)
                                        break;
                                }
                                if (match)
                                {
                                    matchedFeature = feature;
                                    break;
                                }
                            }
                            // Runs for every item, with null when no feature matched.
                            if (onComplete != null)
                                onComplete(matchedFeature);
                        }
                    }
                    else if (onComplete != null)
                        onComplete(null);
                }
                else if (onComplete != null)
                    onComplete(null);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        string CreateWhereClause(LookupItem[] lookupItems, bool isAGOL)
        {
            // Each distinct key becomes one LOWER(field) IN (...) term, and the terms are joined
            // with AND. For example, City values "Paris" and "O'Hare " give LOWER(City) IN
            // ('paris','o''hare'). Aggregate throws when no item has any key.
            var whereClauseFields = lookupItems.SelectMany(p => p.LookupValues.Keys).Distinct();
            if (isAGOL)
            {
                return whereClauseFields.Select(f => string.Format("LOWER({0}) IN ({1})", f,
                                         string.Join(",", lookupItems.Select(p => GetValueAsString(p.LookupValues[f])).Distinct().Select(p => this.fieldTypes[f] == "number" ? FormatNumber(p) : string.Format("N'{0}'", p)).ToArray()))).Aggregate((f1, f2) => f1 + " AND " + f2);
            }
            else
            {
                return whereClauseFields.Select(f => string.Format("LOWER({0}) IN ({1})", f,
                                         string.Join(",", lookupItems.Select(p => GetValueAsString(p.LookupValues[f])).Distinct().Select(p => this.fieldTypes[f] == "number" ? FormatNumber(p) : string.Format("'{0}'", p)).ToArray()))).Aggregate((f1, f2) => f1 + " AND " + f2);
            }
        }

        /// <summary>
        /// The value is parsed and printed again with the invariant culture in round-trip format,
        /// so "1.50" becomes 1.5. Text that does not parse becomes the SQL keyword NULL.
        /// </summary>
        string FormatNumber(string value)
        {
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number.ToString("R", CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        /// Null becomes an empty string. Otherwise single quotes are doubled for SQL, and the text
        /// is trimmed and lowercased to match LOWER(field).
        /// </summary>
        string GetValueAsString(object obj)
        {
            var s = System.Convert.ToString(obj, CultureInfo.InvariantCulture);
            if (s != null)
                return s.Replace("'", "''").Trim().ToLower();
            return string.Empty;
        }
    }
}
