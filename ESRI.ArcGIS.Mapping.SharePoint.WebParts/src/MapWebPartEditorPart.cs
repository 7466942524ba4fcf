/*
 * Carries eleven configuration strings of the map web part being edited between server and
 * browser, one hidden field per setting. CreateChildControls builds the fields and then calls
 * SyncChanges, which fills them from the part. On postback, ApplyChanges copies the posted values
 * back. Personalization scope picks the target: shared scope reads and writes the shared
 * properties, while user scope prefers each *_User property when it holds more than two characters
 * and writes one only when the posted value does. ProxyUrl has no per-user counterpart here.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts {
  public class MapWebPartEditorPart : EditorPart {
    /// <summary>
    /// These fields are null until CreateChildControls runs, which is why SyncChanges and
    /// ApplyChanges both call EnsureChildControls first.
    /// </summary>
    HiddenField _mapConfiguration;
    HiddenField _connections;
    HiddenField _customBaseMapUrl;
    HiddenField _ribbonConfiguration;
    HiddenField _mapWebPartStartupOptions;
    HiddenField _customExtensionsConfig;
    HiddenField _ribbonXml;
    HiddenField _proxyUrl;
    HiddenField _extensionBehaviors;
    HiddenField _toolsConfiguration;
    HiddenField _printConfiguration;
    public MapWebPartEditorPart(string webPartID) {
      // For web part ID "wp1" this yields "wp1_MapToolPart", tying the editor's ID to the part it
      // edits.
      ID = string.Format("{0}_MapToolPart", webPartID);


      // No title bar or border is rendered around the editor.
      ChromeType = PartChromeType.None;
    }

    protected override void CreateChildControls() {
      // Clearing first means a rebuild replaces the fields rather than adding a second set.
      Controls.Clear();

      //MapConfiguration
      _mapConfiguration = new HiddenField();
      _mapConfiguration.ID = "MapConfiguration";
      Controls.Add(_mapConfiguration);

      //Connections
      _connections = new HiddenField();
      _connections.ID = "Connections";
      Controls.Add(_connections);

      //CustomBaseMapUrl
      _customBaseMapUrl = new HiddenField();
      _customBaseMapUrl.ID = "CustomBaseMapUrl";
      Controls.Add(_customBaseMapUrl);

      //RibbonConfiguration
      _ribbonConfiguration = new HiddenField();
      _ribbonConfiguration.ID = "RibbonConfiguration";
      Controls.Add(_ribbonConfiguration);

      //MapWebPartStartupOptions
      _mapWebPartStartupOptions = new HiddenField();
      _mapWebPartStartupOptions.ID = "MapWebPartStartupOptions";
      Controls.Add(_mapWebPartStartupOptions);

      //CustomExtensions
      _customExtensionsConfig = new HiddenField();
      _customExtensionsConfig.ID = "CustomExtensionsConfig";
      Controls.Add(_customExtensionsConfig);

      //Extension Behaviors
      _extensionBehaviors = new HiddenField();
      _extensionBehaviors.ID = "ExtensionBehaviors";
      Controls.Add(_extensionBehaviors);

      //RibbonXml
      _ribbonXml = new HiddenField();
      _ribbonXml.ID = "RibbonXml";
      Controls.Add(_ribbonXml);

      //Proxy Url
      _proxyUrl = new HiddenField();
      _proxyUrl.ID = "ProxyUrl";
      Controls.Add(_proxyUrl);

      //ToolsConfiguration
      _toolsConfiguration = new HiddenField();
      _toolsConfiguration.ID = "ToolsConfiguration";
      Controls.Add(_toolsConfiguration);

      //Print Configuration
      _printConfiguration = new HiddenField();
      _printConfiguration.ID = "PrintConfiguration";
      Controls.Add(_printConfiguration);

      // Fills the new fields from the part right away, so they hold its current values as soon as
      // they are created.
      SyncChanges();
    }

    /// <summary>
    /// True only when the page has a ScriptManager and it is processing a partial postback; a page
    /// without one gives false.
    /// </summary>
    private bool IsAsyncPostBack {
      get {
        ScriptManager sm = ScriptManager.GetCurrent(Page);
        return (sm != null && sm.IsInAsyncPostBack);
      }
    }

    public override void SyncChanges() {
      // Guarantees the hidden fields exist before they are assigned, whichever of this method and
      // CreateChildControls is reached first.
      EnsureChildControls();

      // WebPartToEdit must implement IMapWebPart; otherwise part is null and the first property
      // read below throws.
      IMapWebPart part = this.WebPartToEdit as IMapWebPart;

      // Shared scope edits the values every user sees, so the shared properties are shown as
      // stored.
      if (WebPartManager.Personalization.Scope == PersonalizationScope.Shared) {
        _mapConfiguration.Value = part.MapConfiguration;
        _connections.Value = part.Connections;
        _customBaseMapUrl.Value = part.CustomBaseMapUrl;
        _ribbonConfiguration.Value = part.RibbonConfiguration;
        _mapWebPartStartupOptions.Value = part.MapWebPartStartupOptions;
        _customExtensionsConfig.Value = part.CustomExtensions;
        _ribbonXml.Value = part.RibbonXml;
        _extensionBehaviors.Value = part.ExtensionBehaviors;
        _proxyUrl.Value = part.ProxyUrl;
        _toolsConfiguration.Value = part.ToolsConfiguration;
        _printConfiguration.Value = part.PrintConfiguration;

      } else {

        // A user value counts only past two characters: null, "" or any two-character string falls
        // back to the shared value, while a three-character one is shown.
        if (part.MapConfiguration_User != null && part.MapConfiguration_User.Length > 2) {
          _mapConfiguration.Value = part.MapConfiguration_User;
        } else {
          _mapConfiguration.Value = part.MapConfiguration;
        }

        // The same test runs for each remaining setting on its own, so one setting can come from
        // the user while another comes from the shared value.
        if (part.Connections_User != null && part.Connections_User.Length > 2) {
          _connections.Value = part.Connections_User;
        } else {
          _connections.Value = part.Connections;
        }

        if (part.CustomBaseMapUrl_User != null && part.CustomBaseMapUrl_User.Length > 2) {
          _customBaseMapUrl.Value = part.CustomBaseMapUrl_User;
        } else {
          _customBaseMapUrl.Value = part.CustomBaseMapUrl;
        }

        if (part.RibbonConfiguration_User != null && part.RibbonConfiguration_User.Length > 2) {
          _ribbonConfiguration.Value = part.RibbonConfiguration_User;
        } else {
          _ribbonConfiguration.Value = part.RibbonConfiguration;
        }

        if (part.MapWebPartStartupOptions_User != null && part.MapWebPartStartupOptions_User.Length > 2) {
          _mapWebPartStartupOptions.Value = part.MapWebPartStartupOptions_User;
        } else {
          _mapWebPartStartupOptions.Value = part.MapWebPartStartupOptions;
        }

        if (part.CustomExtensions_User != null && part.CustomExtensions_User.Length > 2) {
          _customExtensionsConfig.Value = part.CustomExtensions_User;
        } else {
          _customExtensionsConfig.Value = part.CustomExtensions;
        }

        if (part.RibbonXml_User != null && part.RibbonXml_User.Length > 2) {
          _ribbonXml.Value = part.RibbonXml_User;
        } else {
          _ribbonXml.Value = part.RibbonXml;
        }

        if (part.ExtensionBehaviors_User != null && part.ExtensionBehaviors_User.Length > 2) {
          _extensionBehaviors.Value = part.ExtensionBehaviors_User;
        } else {
          _extensionBehaviors.Value = part.ExtensionBehaviors;
        }

        // In user scope ProxyUrl always shows the shared value; no per-user proxy is read.
        _proxyUrl.Value = part.ProxyUrl;

        if (part.ToolsConfiguration_User != null && part.ToolsConfiguration_User.Length > 2) {
          _toolsConfiguration.Value = part.ToolsConfiguration_User;
        } else {
          _toolsConfiguration.Value = part.ToolsConfiguration;
        }

        if (part.PrintConfiguration_User != null && part.PrintConfiguration_User.Length > 2) {
          _printConfiguration.Value = part.PrintConfiguration_User;
        } else {
          _printConfiguration.Value = part.PrintConfiguration;
        }
      }
    }

    public override bool ApplyChanges() {
      // Builds the fields if needed so the posted values can be read from them.
      EnsureChildControls();

      IMapWebPart part = this.WebPartToEdit as IMapWebPart;

      if (WebPartManager.Personalization.Scope == PersonalizationScope.Shared) {
        // Shared scope overwrites every shared property with the posted value, even when it is
        // empty.
        part.MapConfiguration = _mapConfiguration.Value;
        part.Connections = _connections.Value;
        part.CustomBaseMapUrl = _customBaseMapUrl.Value;
        part.RibbonConfiguration = _ribbonConfiguration.Value;
        part.MapWebPartStartupOptions = _mapWebPartStartupOptions.Value;
        part.CustomExtensions = _customExtensionsConfig.Value;
        part.RibbonXml = _ribbonXml.Value;
        part.ExtensionBehaviors = _extensionBehaviors.Value;
        part.ProxyUrl = _proxyUrl.Value;
        part.ToolsConfiguration = _toolsConfiguration.Value;
        part.PrintConfiguration = _printConfiguration.Value;
      } else {
        //Only peristent to user when not empty
        if (_mapConfiguration.Value != null && _mapConfiguration.Value.Length > 2) {
          // A posted value of two characters or fewer is skipped and any earlier user value stays
          // in place, so this editor cannot reset a user setting back to the shared one.
          part.MapConfiguration_User = _mapConfiguration.Value;
        }
        if (_connections.Value != null && _connections.Value.Length > 2) {
          part.Connections_User = _connections.Value;
        }
        if (_customBaseMapUrl.Value != null && _customBaseMapUrl.Value.Length > 2) {
          part.CustomBaseMapUrl_User = _customBaseMapUrl.Value;
        }
        if (_ribbonConfiguration.Value != null && _ribbonConfiguration.Value.Length > 2) {
          part.RibbonConfiguration_User = _ribbonConfiguration.Value;
        }
        if (_mapWebPartStartupOptions.Value != null && _mapWebPartStartupOptions.Value.Length > 2) {
          part.MapWebPartStartupOptions_User = _mapWebPartStartupOptions.Value;
        }
        if (_customExtensionsConfig.Value != null && _customExtensionsConfig.Value.Length > 2) {
          part.CustomExtensions_User = _customExtensionsConfig.Value;
        }
        if (_ribbonXml.Value != null && _ribbonXml.Value.Length > 2) {
          part.RibbonXml_User = _ribbonXml.Value;
        }
        if (_extensionBehaviors.Value != null && _extensionBehaviors.Value.Length > 2) {
          part.ExtensionBehaviors_User = _extensionBehaviors.Value;
        }
        // ProxyUrl is not written in user scope, so a change to that field there is not stored.
        if (_toolsConfiguration.Value != null && _toolsConfiguration.Value.Length > 2) {
          part.ToolsConfiguration_User = _toolsConfiguration.Value;
        }
        if (_printConfiguration.Value != null && _printConfiguration.Value.Length > 2) {
          part.PrintConfiguration_User = _printConfiguration.Value;
        }
      }
      // Returns true in both scopes; the strings are stored as posted, without parsing.
      return true;
    }
  }
}
