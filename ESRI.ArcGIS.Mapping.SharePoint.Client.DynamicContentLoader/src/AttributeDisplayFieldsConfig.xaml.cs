/*
 * Lists the fields of the graphics layer selected in the map web part, each with a check box that
 * says whether the field shows in the attribute display, and sends each change back as a ribbon
 * command with the field's name and the new visibility. It registers itself with the browser as
 * "AttributeDisplayFieldsConfig" so script can call Refresh when the selection changes.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Navigation;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    /// <summary>
    /// The attribute display fields configuration page
    /// </summary>
    [ScriptableType]
    public partial class AttributeDisplayFieldsConfig : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeDisplayFieldsConfig"/> class.
        /// </summary>
        public AttributeDisplayFieldsConfig()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Invoked when the Page is navigated to.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.bindUIToLayer();
            HtmlPage.RegisterScriptableObject("AttributeDisplayFieldsConfig", this);
        }

        /// <summary>
        /// Binds UI to current selected layer: the fields of a graphics layer, read from the
        /// attached LayerExtensions.FieldsProperty value; any other layer, or none, lists nothing.
        /// </summary>
        private void bindUIToLayer()
        {
            GraphicsLayer layer = WebPartComponentHelper.GetCurrentSelectedLayer() as GraphicsLayer;
            this.FieldsList.ItemsSource = layer == null ? null : layer.GetValue(LayerExtensions.FieldsProperty) as Collection<FieldInfo>;
        }

        private void Field_Click(object sender, RoutedEventArgs e)
        {
            // The check box has already toggled when Click is raised, so it holds the new value.
            CheckBox checkBox = (CheckBox)sender;
            FieldInfo field = (FieldInfo)checkBox.DataContext;
            WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeAttributeDisplayVisibility", field.Name, checkBox.IsChecked == true);
        }

        /// <summary>
        /// Refreshes the UI according to the current selected layer.
        /// </summary>
        [ScriptableMember]
        public void Refresh()
        {
            this.bindUIToLayer();
        }
    }
}
