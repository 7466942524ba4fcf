/*
 * Builds a CSV table and a JSON parameter string from a batch of lookup items and passes both to
 * Publisher.GenerateFeatures. On success, it hands the first layer's feature set back to the
 * caller as a JSON string. DoLookup drives the whole flow, and the private helpers only format
 * input or unpack output. Building the CSV also rewrites each item's Id to its position in the
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Mapping.ArcGISOnline.Publishing;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.Mapping.PlaceNameLookup {
  public class HostedPlaceNameLookupHelper {
    #region Members

    private readonly string lookupType;
    private readonly string[] lookupFields;
    private readonly string sharingUrl;
    private string token;

    #endregion
    
    #region Constructors

    public HostedPlaceNameLookupHelper(string lookupType, IEnumerable<string> lookupFields, string sharingUrl = null, string token = null) {
      this.lookupType = lookupType;
      // ToArray copies the field names once, so later changes to the caller's sequence do not
      // affect this helper.
      this.lookupFields = lookupFields.ToArray();
      // A null sharing URL falls back to the public ArcGIS Online sharing endpoint.
      this.sharingUrl = sharingUrl ?? "http://www.arcgis.com/sharing/";
      this.token = token;
    }
    
    #endregion
    
    #region Methods

    public void DoLookup(LookupItem[] lookupItems, Action<string> onComplete, Action onError) {
      var publisher = new Publisher(sharingUrl, token, false);
      // CreateCsv runs before the request is sent, so item Ids are already reassigned when the
      // callback fires.
      publisher.GenerateFeatures("csv", CreateCsv(lookupItems, lookupFields), CreateParameters(lookupType, lookupFields), true, false, (post) => {
        // Either callback may be null. onComplete can still receive null when the response lacks
        // the expected layers and featureSet shape.
        if (!post.ErrorOccured && post.FeatureCollection != null) {
          var json = ExtractFeatureSetJSON((IDictionary<string, object>)post.FeatureCollection);
          if (onComplete != null) onComplete(json);
        } else {
          if (onError != null) onError();
        }
      }, null);
    }

    /// <summary>
    /// Only layers[0].featureSet is read. Any missing key or unexpected type along that path
    /// returns null instead of throwing.
    /// </summary>
    private string ExtractFeatureSetJSON(IDictionary<string, object> dictionary) {
      object layersObject;
      if (dictionary.TryGetValue("layers", out layersObject)) {
        var layers = layersObject as object[];
        if (layers != null && layers.Length > 0) {
          var layer = layers[0] as IDictionary<string, object>;
          object fsObject;
          if (layer != null && layer.TryGetValue("featureSet", out fsObject)) {
            var fs = fsObject as IDictionary<string, object>;
            if (fs != null) {
              return new JavaScriptSerializer().Serialize(fs);
            }
          }
        }
      }
      return null;
    }

    private string CreateParameters(string lookupType, IEnumerable<string> fields) {
      IDictionary<string, string> lookupFieldsByName = new Dictionary<string, string>();
      // Each field maps to itself, so duplicate field names collapse into one entry.
      foreach (var field in fields) lookupFieldsByName[field] = field;

      // The schema lists each lookup field as a string and appends FID as an integer, in the same
      // column order CreateCsv writes.
      var parameters = new {
        sourceLocationType = lookupType,
        sourceCountry = new { wkid = 4326 },
        locationType = "lookup",
        lookupFields = lookupFieldsByName,
        uploadFormat = "true",
        sourceSchema = new {
          type = LookupItem.IdFieldName,
          fields = fields.Select(name => new { name, type = "esriFieldTypeString" })
            .Concat(new [] { new { name = LookupItem.IdFieldName, type = "esriFieldTypeInteger" }})
        }
      };
      
      return new JavaScriptSerializer().Serialize(parameters);
    }

    private string CreateCsv(LookupItem[] lookupItems, IEnumerable<string> lookupFields) {
      var sb = new StringBuilder();
      // With no seed, Aggregate throws on an empty field list.
      sb.Append(lookupFields.Aggregate((s1, s2) => s1 + "," + s2));
      sb.AppendLine("," + LookupItem.IdFieldName);
      for (int i = 0; i < lookupItems.Length; i++) {
        var lookupItem = lookupItems[i];
        // The Id is overwritten with the array index. For example, the third item gets Id 2,
        // written in the last column.
        lookupItem.Id = i;
        sb.Append(lookupFields.Select((p) => {
          object value = null;
          // A missing dictionary or key leaves value null, which is written as an empty cell.
          if (lookupItem.LookupValues != null) lookupItem.LookupValues.TryGetValue(p, out value);
          return EscapeCsvValue(value);
        }).Aggregate((s1, s2) => s1 + "," + s2));
        sb.AppendLine("," + lookupItem.Id);
      }
      return sb.ToString();
    }

    private static string EscapeCsvValue(object value) {
      var text = value == null ? string.Empty : value.ToString();
      // For example, a,b becomes "a,b" and say "x" becomes "say ""x""". Header names are not
      // escaped.
      if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return text;
      return "\"" + text.Replace("\"", "\"\"") + "\"";
    }

    #endregion
  }
}
