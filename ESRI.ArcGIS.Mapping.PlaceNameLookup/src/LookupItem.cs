/*
 * Holds one place's lookup values keyed by field name, plus the row Id that the CSV writer assigns
 * under FID.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Client;

namespace ESRI.ArcGIS.Mapping.PlaceNameLookup {
  public class LookupItem {
    #region Constants
    public const string IdFieldName = "FID";
    #endregion

    #region Properties
    public IDictionary<string, object> LookupValues { get; set; }
    public int Id { get; set; }
    public Graphic graphic { get; set; }

    #endregion
  }
}
