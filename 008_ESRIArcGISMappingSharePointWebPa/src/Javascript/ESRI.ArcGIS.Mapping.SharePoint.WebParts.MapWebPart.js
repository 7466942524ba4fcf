// Page component of the Silverlight map web part: joins the SharePoint ribbon to the map application
// (011). The ribbon asks it which commands it handles and hands them on to the application's scriptable
// object; the application reports its executable commands, focus, selected layer and sign-in state back
// through the underscore members. The web part's start-up script creates it and its ScriptControl.
Type.registerNamespace('ESRI.ArcGIS.Mapping.SharePoint.WebParts');

ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart = function (componentId, silverlightControlId, isEditMode, rootSiteUrl, siteUrl, webApplicationUrl, dynamicContentLoaderUrl, culture, sharePointServerVersion) {
    ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.initializeBase(this);
    this._componentId = componentId;
    this._silverlightControlId = silverlightControlId;
    this._isEditMode = isEditMode;
    this._rootSiteUrl = rootSiteUrl;
    this._siteUrl = siteUrl;
    this._webApplicationUrl = webApplicationUrl;
    this._dynamicContentLoaderUrl = dynamicContentLoaderUrl;
    this._culture = culture;
    this._sharePointServerVersion = sharePointServerVersion;
    this._commands = [];
    this._layer = null;
    this._autoUpdateType = null;
};

// The component whose map last had the focus; the flyout pages (003) ask for it by this window function.
window.esri_arcgis_mapping_sharepoint_webpart_currentMapWebPart = null;
window.esri_arcgis_mapping_sharepoint_webpart_getCurrentMapWebPart = function () {
    return window.esri_arcgis_mapping_sharepoint_webpart_currentMapWebPart;
};

ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.prototype = {
    // The application's scriptable object, registered under the plug-in's id; null until it has loaded.
    _application: function () {
        var plugin = document.getElementById(this._silverlightControlId);
        return plugin && plugin.content ? plugin.content[this._silverlightControlId] : null;
    },

    _setCommands: function (commandsJson) {
        this._commands = commandsJson ? Sys.Serialization.JavaScriptSerializer.deserialize(commandsJson) || [] : [];
        RefreshCommandUI();
    },

    // Ribbon page component members.
    init: function () { },
    getId: function () { return this._componentId; },
    getFocusedCommands: function () { return this._commands; },
    getGlobalCommands: function () { return []; },
    isFocusable: function () { return true; },
    canHandleCommand: function (commandId) { return Array.contains(this._commands, commandId); },
    handleCommand: function (commandId, properties, sequenceNumber) {
        var application = this._application();
        return application ? application.handleCommand(commandId, properties, sequenceNumber || 0) : false;
    },
    receiveFocus: function () {
        window.esri_arcgis_mapping_sharepoint_webpart_currentMapWebPart = this._componentId;
        var application = this._application();
        if (application) application.receiveFocus();
        return true;
    },
    yieldFocus: function () {
        var application = this._application();
        if (application) application.yieldFocus();
        return true;
    },

    // Called by the application (and the start-up script in edit mode).
    _signalFocusReceived: function () {
        window.esri_arcgis_mapping_sharepoint_webpart_currentMapWebPart = this._componentId;
        SP.Ribbon.PageManager.get_instance().get_focusManager().requestFocusForComponent(this);
    },
    _signalLoadComplete: function (commandsJson) { this._setCommands(commandsJson); },
    _refreshRibbon: function (commandsJson) { this._setCommands(commandsJson); },
    _onLayerSelected: function (rendererType, rendererAttributeDisplayName, fields, pollIntervalType, commandsJson) {
        this._layer = { rendererType: rendererType, rendererAttribute: rendererAttributeDisplayName, fields: fields };
        this._autoUpdateType = pollIntervalType;
        this._setCommands(commandsJson);
    },
    _setLayerRendererProperties: function (rendererType, attributeName) {
        this._layer = this._layer || {};
        this._layer.rendererType = rendererType;
        this._layer.rendererAttribute = attributeName;
        RefreshCommandUI();
    },
    _setAttributeForCurrentRenderer: function (attributeName) {
        this._layer = this._layer || {};
        this._layer.rendererAttribute = attributeName;
        RefreshCommandUI();
    },
    _setLayerPollIntervalTypeExt: function (pollIntervalType) {
        this._autoUpdateType = pollIntervalType;
        RefreshCommandUI();
    },
    _getAutoUpdateTypeString: function () { return this._autoUpdateType; },
    // Asks the application for the sign-in state; it answers through _updateRibbonSignInButton_JS.
    _updateRibbonSignInButton_Silverlight: function () {
        var application = this._application();
        if (application) application.updateRibbonSignInButton_Silverlight();
    },
    // Shows Sign Out on the ribbon's sign-in button while signed in, else Sign In.
    _updateRibbonSignInButton_JS: function (unused, isSignedIn, signInText, signOutText) {
        var button = document.getElementById('ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapCenterTab.LoginGroup.SignIn-Large');
        var labels = button ? button.getElementsByTagName('span') : [];
        for (var i = 0; i < labels.length; i++) {
            if (Sys.UI.DomElement.containsCssClass(labels[i], 'ms-cui-ctl-largelabel')) {
                labels[i].innerHTML = '';
                labels[i].appendChild(document.createTextNode(isSignedIn ? signOutText : signInText));
            }
        }
    },

    // Called by the flyout pages (003).
    _getRootSiteUrl: function () { return this._rootSiteUrl; },
    _getSiteUrl: function () { return this._siteUrl; },
    _getWebApplicationUrl: function () { return this._webApplicationUrl; },
    _getSharePointServerVersion: function () { return this._sharePointServerVersion; },
    _getSelectedLayerProperties: function () {
        var application = this._application();
        return application ? application._getSelectedLayerProperties() : null;
    },
    _getIsLayerEditable: function () {
        var application = this._application();
        return application ? application._getIsLayerEditable() : null;
    },
    _getProxyUrl: function () {
        var application = this._application();
        return application ? application._getProxyUrl() : null;
    }
};
ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.registerClass('ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart', CUI.Page.PageComponent);

// Client control on the web part's element: in edit mode, the tool pane's OK and Apply buttons first let the
// application write its settings into the editor part's hidden fields.
ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.ScriptControl = function (element) {
    ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.ScriptControl.initializeBase(this, [element]);
    this._silverlightControlId = null;
    this._isEditMode = false;
    this._okButtonClientId = null;
    this._applyButtonClientId = null;
};

ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.ScriptControl.prototype = {
    get_silverlightControlId: function () { return this._silverlightControlId; },
    set_silverlightControlId: function (value) { this._silverlightControlId = value; },
    get_isEditMode: function () { return this._isEditMode; },
    set_isEditMode: function (value) { this._isEditMode = value; },
    get_okButtonClientId: function () { return this._okButtonClientId; },
    set_okButtonClientId: function (value) { this._okButtonClientId = value; },
    get_applyButtonClientId: function () { return this._applyButtonClientId; },
    set_applyButtonClientId: function (value) { this._applyButtonClientId = value; },

    initialize: function () {
        ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.ScriptControl.callBaseMethod(this, 'initialize');
        if (!this._isEditMode) return;
        var self = this;
        var hook = function (buttonId, method) {
            var button = buttonId ? $get(buttonId) : null;
            if (button) $addHandler(button, 'click', function () {
                var plugin = $get(self._silverlightControlId);
                var application = plugin && plugin.content ? plugin.content[self._silverlightControlId] : null;
                if (application) application[method]();
            });
        };
        hook(this._okButtonClientId, 'onOkClicked');
        hook(this._applyButtonClientId, 'onApplyClicked');
    }
};
ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.ScriptControl.registerClass('ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.ScriptControl', Sys.UI.Control);

if (typeof (Sys) !== 'undefined' && Sys.Application) Sys.Application.notifyScriptLoaded();
SP.SOD.notifyScriptLoadedAndExecuteWaitingJobs('ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.js');
