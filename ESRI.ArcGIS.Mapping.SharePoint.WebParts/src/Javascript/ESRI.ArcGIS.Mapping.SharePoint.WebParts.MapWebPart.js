// Page component of the Silverlight map web part: joins the SharePoint ribbon to the map application
// (011). The ribbon asks it which commands it handles and hands them on to the application's scriptable
// object; the application reports its executable commands, focus, selected layer and sign-in state back
// through the underscore members. The web part's start-up script creates it and its ScriptControl. The page
// component itself answers the contextual group's command, fills the drop-downs whose items depend on the
// selected layer, shows the flyout pages (003) and turns the ribbon's colour, spinner and gallery values into
// the arguments the application reads.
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
    this._hasFocus = false;
    this._contextualGroupCommand = componentId + '_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.EnableContextualGroup';
};

// The flyout pages (003), by the query command of the gallery button that shows them: the page, the command its
// changes are sent with, and its size.
ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart._flyoutPages = {
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.LayerTransparency': { page: 'Slider.xaml', callback: 'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeLayerTransparency', width: 190, height: 60 },
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ConfigurePopUpFields': { page: 'PopupFieldsConfig.xaml', width: 400, height: 300 },
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.Symbol': { page: 'SymbolSelector.xaml', width: 320, height: 320 },
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ConfigureAttributeDisplay': { page: 'AttributeDisplayFieldsConfig.xaml', width: 190, height: 300 },
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ColorScheme': { page: 'ColorRamp.xaml', width: 190, height: 200 },
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.HeatMapIntensity': { page: 'HeatMapIntensitySlider.xaml', width: 190, height: 60 }
};

// The drop-downs filled when they open: the command their items send and, for fixed lists, the items
// ([CommandValueId, label]); the attribute drop-down lists the selected layer's fields.
ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart._dropDowns = {
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.PopulateQueryCommands.Renderer': { command: 'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeRenderer', items: [['SimpleRenderer', 'Simple'], ['ClassBreaksRenderer', 'Class Breaks'], ['UniqueValueRenderer', 'Unique Value']] },
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.PopulateQueryCommands.PollForUpdatesType': { command: 'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangePollForUpdateType', items: [['Seconds', 'Seconds'], ['Minutes', 'Minutes']] },
    'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.PopulateQueryCommands.Attribute': { command: 'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeAttribute', items: null }
};

// Commands whose value the application reads as the first argument: a colour (hex) or a spinner's value. A flyout page
// (003) sends ChangeHeatMapIntensity with that argument already in place.
ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart._valueCommands = ['SymbolBorderColor', 'SymbolFillColor', 'ClusterFillColor', 'ClusterForeColor',
    'ThemeBackgroundStartGradientColor', 'ThemeBackgroundEndGradientColor', 'ThemeBackgroundTextColor', 'ThemeAccentColor', 'ThemeAccentTextColor',
    'ThemeSelectionColor', 'ThemeSelectionOutlineColor', 'ChangeHeatMapIntensity'];

// The base map gallery's buttons send ChangeBaseMap, which the application answers though it does not list it.
ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart._changeBaseMapCommand = 'ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeBaseMap';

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

    // The ribbon registers focused commands when the map takes the focus; those that arrive later are registered
    // here while it has the focus, so that they reach this component.
    _setCommands: function (commandsJson) {
        this._commands = commandsJson ? Sys.Serialization.JavaScriptSerializer.deserialize(commandsJson) || [] : [];
        if (this._hasFocus) {
            var dispatcher = SP.Ribbon.PageManager.get_instance().get_commandDispatcher();
            for (var i = 0; i < this._commands.length; i++) dispatcher.registerCommandHandler(this._commands[i], this);
        }
        RefreshCommandUI();
    },

    // Ribbon page component members.
    init: function () { },
    getId: function () { return this._componentId; },
    getFocusedCommands: function () { return this._commands.concat([ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart._changeBaseMapCommand]); },
    getGlobalCommands: function () { return [this._contextualGroupCommand]; },
    isFocusable: function () { return true; },
    canHandleCommand: function (commandId) {
        return commandId === this._contextualGroupCommand || Array.contains(this.getFocusedCommands(), commandId);
    },
    handleCommand: function (commandId, properties, sequenceNumber) {
        var type = ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart;
        if (commandId === this._contextualGroupCommand) return true;
        var page = type._flyoutPages[commandId];
        if (page) {
            if (properties) properties.InnerHTML = this._dropDownMenuSilverlightControl(page);
            return properties ? properties.InnerHTML : null;
        }
        var dropDown = type._dropDowns[commandId];
        if (dropDown) {
            if (properties) properties.PopulationXML = this._menuXml(commandId, dropDown.command, dropDown.items || this._fieldItems());
            return true;
        }
        var application = this._application();
        if (!application) return false;
        var name = commandId.substring(commandId.lastIndexOf('.') + 1);
        if (properties && (properties.Color !== undefined || properties.Value !== undefined) && Array.contains(type._valueCommands, name) && commandId.indexOf('.Commands.') > -1) {
            properties = [properties.Color !== undefined ? properties.Color : properties.Value];
        }
        else if (properties && name === 'ChangeBaseMap') {
            var baseMap = this._baseMaps()[parseInt(properties.CommandValueId, 10)];
            if (!baseMap) return false;
            properties = [baseMap.Name, baseMap.Url];
        }
        return application.handleCommand(commandId, properties, sequenceNumber || 0);
    },
    receiveFocus: function () {
        this._hasFocus = true;
        window.esri_arcgis_mapping_sharepoint_webpart_currentMapWebPart = this._componentId;
        var application = this._application();
        if (application) application.receiveFocus();
        return true;
    },
    yieldFocus: function () {
        this._hasFocus = false;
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
        var button = document.getElementById(this._componentId + '_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapCenterTab.LoginGroup.SignIn-Large');
        var labels = button ? button.getElementsByTagName('span') : [];
        for (var i = 0; i < labels.length; i++) {
            if (Sys.UI.DomElement.containsCssClass(labels[i], 'ms-cui-ctl-largelabel')) {
                labels[i].innerHTML = '';
                labels[i].appendChild(document.createTextNode(isSignedIn ? signOutText : signInText));
            }
        }
    },

    // The Silverlight object showing a flyout page (003), the one object of that id that the application refreshes
    // when the selected layer changes. Its init parameters are plain values, as 003's App and pages read them.
    _dropDownMenuSilverlightControl: function (page) {
        var initParams = 'PageUrl=' + page.page + ',Culture=' + this._culture + ',PageWidth=' + page.width + ',PageHeight=' + page.height;
        if (page.callback) initParams += ',CallbackCommandId=' + page.callback;
        return '<object id="ESRI.ArcGIS.Mapping.SharePoint.DropDownMenuSiverlightControl" data="data:application/x-silverlight-2," type="application/x-silverlight-2"' +
            ' width="' + page.width + '" height="' + page.height + '">' +
            '<param name="source" value="' + this._escape(this._dynamicContentLoaderUrl) + '"/>' +
            '<param name="initParams" value="' + this._escape(initParams) + '"/>' +
            '<param name="windowless" value="true"/><param name="background" value="transparent"/></object>';
    },
    _menuXml: function (id, command, items) {
        var xml = '<Menu Id="' + id + '.Menu"><MenuSection Id="' + id + '.Menu.MenuSection"><Controls Id="' + id + '.Menu.MenuSection.Controls">';
        for (var i = 0; i < items.length; i++) {
            xml += '<Button Id="' + id + '.Menu.' + i + '" Sequence="' + (i + 1) * 10 + '" LabelText="' + this._escape(items[i][1]) +
                '" Command="' + command + '" CommandValueId="' + this._escape(items[i][0]) + '" />';
        }
        return xml + '</Controls></MenuSection></Menu>';
    },
    _fieldItems: function () {
        var fields = this._layer && this._layer.fields ? Sys.Serialization.JavaScriptSerializer.deserialize(this._layer.fields) || [] : [];
        var items = [];
        for (var i = 0; i < fields.length; i++) items.push([fields[i].Name, fields[i].DisplayName || fields[i].Name]);
        return items;
    },
    // The base maps in the order of the Base Maps list, as the gallery's buttons number them.
    _baseMaps: function () {
        var application = this._application();
        var store = application ? application._getConfigurationStore() : null;
        var baseMaps = store ? Sys.Serialization.JavaScriptSerializer.deserialize(store).BaseMaps || [] : [];
        var result = [];
        for (var i = 0; i < baseMaps.length; i++) if (baseMaps[i]) result.push(baseMaps[i]);
        return result;
    },
    _escape: function (value) {
        return String(value).replace(/&/g, '&amp;').replace(/"/g, '&quot;').replace(/</g, '&lt;').replace(/>/g, '&gt;');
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
