/*
 * Lets an author edit pop-up settings for the layer currently selected in the map web part, and
 * sends each edit back as a ribbon command. On navigation the page fetches the layer, gives it to
 * the MapTipsConfig control and attaches handlers to the layer's fields. It then registers itself
 * with the browser as "PopupFieldsConfig" so page script can call Refresh when the selection
 * changes. Dynamic and tiled layers report any field change by resending all their layer infos,
 * while graphics layers send per-field name and visibility commands. Property changes on the
 * control itself are turned into the matching command by property name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Controls;
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    /// <summary>
    /// The Fields configuration page
    /// </summary>
    [ScriptableType]
    public partial class PopupFieldsConfig : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PopupFieldsConfig"/> class.
        /// </summary>
        public PopupFieldsConfig()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Invoked when the Page is navigated to.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Binding happens before registration, so script can only reach Refresh after the
            // first set of field handlers is in place.
            this.bindUIToLayer();
            HtmlPage.RegisterScriptableObject("PopupFieldsConfig", this);
        }
        /// <summary>
        /// Binds UI to current selected layer.
        /// </summary>
        private void bindUIToLayer()
        {
            // Each call deserializes a new layer object from the web part, so handlers from an
            // earlier binding sit on a different instance.
            Layer layer = WebPartComponentHelper.GetCurrentSelectedLayer();
            // With no selected layer the control keeps whatever layer it had, and no handlers are
            // attached.
            if (layer != null)
            {
                this.MapTipsConfig.Layer = layer;
                // Hooking must follow the assignment, because the hook method walks the fields of
                // MapTipsConfig.Layer.
                this.hookOrUnHookToPropertyChangedEventsOnFields(true);
            }
        }
        /// <summary>
        /// Used for dynamic and tiled layers: a change to any property of any field resends the
        /// full layer information rather than a per-field command.
        /// </summary>
        private void dynamicLayerField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.changeLayerInfos();
        }
        /// <summary>
        /// Used for graphics layers: only DisplayName and VisibleOnMapTip changes produce commands,
        /// each carrying the field's Name as the key and then the new value; other properties are
        /// ignored.
        /// </summary>
        private void field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var field = sender as FieldInfo;
            if (field == null)
            {
                return;
            }
            switch (e.PropertyName)
            {
                case "DisplayName":
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeFieldName", field.Name, field.DisplayName);
                    break;
                case "VisibleOnMapTip":
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeFieldMapTipVisibility", field.Name, field.VisibleOnMapTip);
                    break;
            }
        }

        /// <summary>
        /// Attaches or detaches field handlers on the control's current layer; hook set to true
        /// attaches. Base map layers get no handlers, and neither do layers that are not dynamic,
        /// tiled or graphics layers. A missing field collection ends the walk with nothing
        /// attached.
        /// </summary>
        private void hookOrUnHookToPropertyChangedEventsOnFields(bool hook)
        {
            if (this.MapTipsConfig.Layer != null)
            {
                if (this.MapTipsConfig.Layer is ArcGISDynamicMapServiceLayer || this.MapTipsConfig.Layer is ArcGISTiledMapServiceLayer)
                {
                    // Base map dynamic or tiled layers are skipped, so edits to their fields send
                    // nothing.
                    if (!this.MapTipsConfig.Layer.GetIsBaseMapLayer())
                    {
                        System.Collections.ObjectModel.Collection<LayerInformation> layerInfos = this.MapTipsConfig.Layer.GetLayerInfos();
                        if (layerInfos != null)
                        {
                            foreach (LayerInformation layerInfo in layerInfos)
                            {
                                foreach (FieldInfo field in layerInfo.Fields)
                                {
                                    if (hook)
                                    {
                                        field.PropertyChanged += this.dynamicLayerField_PropertyChanged;
                                    }
                                    else
                                    {
                                        // Removing a handler that was never added has no effect on
                                        // a .NET event, so unhooking fields that were never hooked
                                        // changes nothing.
                                        field.PropertyChanged -= this.dynamicLayerField_PropertyChanged;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    GraphicsLayer gLayer = this.MapTipsConfig.Layer as GraphicsLayer;
                    if (gLayer == null)
                    {
                        return;
                    }
                    // Graphics layer fields are read from the attached
                    // LayerExtensions.FieldsProperty value rather than from layer infos.
                    System.Collections.ObjectModel.Collection<FieldInfo> fields = gLayer.GetValue(LayerExtensions.FieldsProperty) as System.Collections.ObjectModel.Collection<FieldInfo>;
                    if (fields == null)
                    {
                        return;
                    }
                    foreach (FieldInfo field in fields)
                    {
                        if (hook)
                        {
                            // Wrapping the method in a new delegate does not block later removal,
                            // because delegates compare equal by target and method.
                            field.PropertyChanged += new PropertyChangedEventHandler(this.field_PropertyChanged);
                        }
                        else
                        {
                            field.PropertyChanged -= this.field_PropertyChanged;
                        }
                    }
                }
            }
        }

        private void MapTipsConfig_DisplayFieldChanged(object sender, EventArgs e)
        {
            // Sends the graphics layer's current display field as the command's only argument.
            WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeDisplayField", (MapTipsConfig.Layer as GraphicsLayer).GetDisplayField());
        }

        /// <summary>
        /// Refreshes the UI according to the current selected layer.
        /// </summary>
        [ScriptableMember]
        public void Refresh()
        {
            // Unhooking must come first: it reads MapTipsConfig.Layer, which bindUIToLayer
            // replaces, so the reverse order would leave the old layer's fields subscribed.
            this.hookOrUnHookToPropertyChangedEventsOnFields(false);
            this.bindUIToLayer();
        }

        private void MapTipsConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Graphics layers and other layers accept different property names; a name not listed
            // sends nothing.
            if (this.MapTipsConfig.Layer is GraphicsLayer)
            {
                if (e.PropertyName == "DisplayField")
                {
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeDisplayField", (MapTipsConfig.Layer as GraphicsLayer).GetDisplayField());
                    return;

                }
                if (e.PropertyName == "PopUpsOnClick")
                {
                    // Booleans are sent in their ToString form, "True" or "False".
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangePopUpsOnClick", (MapTipsConfig.Layer as GraphicsLayer).GetPopUpsOnClick().ToString());
                    return;
                }
                if (e.PropertyName == "FromWebMap")
                {
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeFromWebMap", this.MapTipsConfig.Layer.GetUsePopupFromWebMap().ToString());
                    return;
                }
                if (e.PropertyName == "IsPopupEnabled")
                {
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeIsPopupEnabled", LayerProperties.GetIsPopupEnabled(this.MapTipsConfig.Layer).ToString());
                }
            }
            else
            {
                // For a layer that is not a graphics layer, a LayerInfos change goes through the
                // same path as a field edit.
                if (e.PropertyName == "LayerInfos")
                {
                    this.changeLayerInfos();
                    return;
                }
                if (e.PropertyName == "IdentifyLayerIds")
                {
                    System.Collections.ObjectModel.Collection<int> layerIds = this.MapTipsConfig.Layer.GetIdentifyLayerIds();
                    string layerIdsStr = null;
                    // A null id list and an empty one both send null instead of a serialized empty
                    // collection.
                    if (layerIds != null && layerIds.Count > 0)
                    {
                        layerIdsStr = JsonSerializer.Serialize<System.Collections.ObjectModel.Collection<int>>(layerIds);
                    }
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeIdentifyLayerIds", layerIdsStr);
                    return;
                }
                if (e.PropertyName == "FromWebMap")
                {
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeFromWebMap", this.MapTipsConfig.Layer.GetUsePopupFromWebMap().ToString());
                    return;
                }
                if (e.PropertyName == "IsPopupEnabled")
                {
                    WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeIsPopupEnabled", LayerProperties.GetIsPopupEnabled(this.MapTipsConfig.Layer).ToString());
                }
            }
        }
        /// <summary>
        /// Shared by field edits and LayerInfos changes; it always sends the whole collection, or
        /// null when the collection is null or empty.
        /// </summary>
        private void changeLayerInfos()
        {
            System.Collections.ObjectModel.Collection<LayerInformation> layerInfos = this.MapTipsConfig.Layer.GetLayerInfos();
            string layerInfoStr = null;
            if (layerInfos != null && layerInfos.Count > 0)
            {
                layerInfoStr = JsonSerializer.Serialize<System.Collections.ObjectModel.Collection<LayerInformation>>(layerInfos);
            }
            WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeLayerInfos", layerInfoStr);
        }
    }
}
