/*
 * Lets the browser edit one configuration string of the web part being edited, carried in a single
 * hidden field. CreateChildControls builds the field and fills it through SyncChanges.
 * ApplyChanges writes the posted value back: to the shared property in shared scope, or to the
 * per-user property otherwise.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts {
  public class EsriMapWebPartEditorPart : EditorPart {
    HiddenField _configuration;
    public EsriMapWebPartEditorPart(string webPartID) {
      // A web part ID of "wp1" gives "wp1_EsriMapToolPart".
      ID = string.Format("{0}_EsriMapToolPart", webPartID);


      ChromeType = PartChromeType.None;
    }

    protected override void CreateChildControls() {
      Controls.Clear();

      //MapConfiguration
      _configuration = new HiddenField();
      _configuration.ID = "Configuration";
      Controls.Add(_configuration);

      SyncChanges();
    }

    private bool IsAsyncPostBack {
      get {
        ScriptManager sm = ScriptManager.GetCurrent(Page);
        return (sm != null && sm.IsInAsyncPostBack);
      }
    }

    public override void SyncChanges() {
      EnsureChildControls();

      IEsriMapWebPart part = this.WebPartToEdit as IEsriMapWebPart;

      if (WebPartManager.Personalization.Scope == PersonalizationScope.Shared) {
        _configuration.Value = part.Configuration;

      } else {

        // A user value counts only when it has more than two characters, so a null, empty or
        // two-character user value falls back to the shared one.
        if (part.Configuration_User != null && part.Configuration_User.Length > 2) {
          _configuration.Value = part.Configuration_User;
        } else {
          _configuration.Value = part.Configuration;
        }
      }
    }

    public override bool ApplyChanges() {
      EnsureChildControls();

      IEsriMapWebPart part = this.WebPartToEdit as IEsriMapWebPart;

      if (WebPartManager.Personalization.Scope == PersonalizationScope.Shared) {
        part.Configuration = _configuration.Value;
      } else {
        //Only peristent to user when not empty
        if (_configuration.Value != null && _configuration.Value.Length > 2) {
          // Shorter posted values are dropped and any earlier user value stays in place, so user
          // scope cannot clear it this way.
          part.Configuration_User = _configuration.Value;
        }
      }

      return true;
    }
  }
}
