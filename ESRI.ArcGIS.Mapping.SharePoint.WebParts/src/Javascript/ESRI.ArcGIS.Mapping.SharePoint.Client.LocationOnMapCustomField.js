// Page component of the Location field on the New and Edit forms: joins the form's ribbon (the Location
// contextual group, Ribbon/LocationFieldRibbonConfiguration.xml) to the location-on-map application (005). The
// application finds the component at ESRI.ArcGIS.Mapping.SharePoint.LocationOnMapCustomField, sets the Can*
// properties that enable the ribbon's commands, and calls RefreshContextualGroupOnRibbon and _unToggleButton; the
// commands go to the application's scriptable object. The field control's start-up script calls create.
Type.registerNamespace('ESRI.ArcGIS.Mapping.SharePoint.Client');

ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField = function (silverlightControlId) {
    ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.initializeBase(this);
    this._silverlightControlId = silverlightControlId;
    this._toggled = {};
    this.CanSelectLocation = false;
    this.CanFixLocation = false;
    this.CanUpdateLocation = false;
    this.CanChangeBaseMap = false;
    this.CanToggleFullScreen = false;
};

// Each command of the application and the property that enables it.
ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField._commandProperties = {
    'ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.ToggleFullScreen': 'CanToggleFullScreen',
    'ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.SelectLocation': 'CanSelectLocation',
    'ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.FixLocation': 'CanFixLocation',
    'ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.UpdateLocation': 'CanUpdateLocation'
};
// The contextual group's, tab's and group's commands, always enabled.
ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField._containerCommands = [
    'ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.EnableContextualGroup',
    'ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.LocationTab',
    'ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.LocationGroup'
];
// The Fix Location toggle asks its state with this command.
ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField._fixLocationQuery = 'ESRI.ArcGIS.Mapping.SharePoint.LocationField.QueryCommands.FixLocation';
ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField._fixLocation = 'ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.FixLocation';

// Creates the form's component, adds it to the ribbon and puts it where the application looks for it.
ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.create = function (silverlightControlId) {
    var component = new ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField(silverlightControlId);
    ESRI.ArcGIS.Mapping.SharePoint.LocationOnMapCustomField = component;
    SP.Ribbon.PageManager.get_instance().addPageComponent(component);
    return component;
};

ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.prototype = {
    // The application's scriptable object, registered under the plug-in's id; null until it has loaded.
    _application: function () {
        var plugin = document.getElementById(this._silverlightControlId);
        return plugin && plugin.content ? plugin.content[this._silverlightControlId] : null;
    },

    // Ribbon page component members: the commands are global, so the ribbon works wherever the focus is.
    init: function () { },
    getId: function () { return 'ESRI.ArcGIS.Mapping.SharePoint.LocationOnMapCustomField'; },
    getFocusedCommands: function () { return []; },
    getGlobalCommands: function () {
        var type = ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField;
        var commands = type._containerCommands.concat([type._fixLocationQuery]);
        for (var commandId in type._commandProperties) commands.push(commandId);
        return commands;
    },
    isFocusable: function () { return false; },
    canHandleCommand: function (commandId) {
        var type = ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField;
        var property = type._commandProperties[commandId];
        if (property) return this[property] === true;
        return commandId === type._fixLocationQuery || Array.contains(type._containerCommands, commandId);
    },
    handleCommand: function (commandId, properties, sequenceNumber) {
        var type = ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField;
        if (commandId === type._fixLocationQuery) {
            properties.On = this._toggled[type._fixLocation] === true;
            return true;
        }
        if (!type._commandProperties[commandId]) return Array.contains(type._containerCommands, commandId);
        if (commandId === type._fixLocation) this._toggled[commandId] = !!(properties && properties.On);
        var application = this._application();
        if (!application) return false;
        application.handleCommand(commandId, properties, sequenceNumber || 0);
        return true;
    },

    // Called by the application.
    RefreshContextualGroupOnRibbon: function () { RefreshCommandUI(); },
    // Turns a toggle control (controlId) off: its query command then reports the command (commandId) as off.
    _unToggleButton: function (controlId, commandId) {
        this._toggled[commandId] = false;
        RefreshCommandUI();
    }
};
ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.registerClass('ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField', CUI.Page.PageComponent);

if (typeof (Sys) !== 'undefined' && Sys.Application) Sys.Application.notifyScriptLoaded();
SP.SOD.notifyScriptLoadedAndExecuteWaitingJobs('ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.js');
