namespace ESRI.ArcGIS.Mapping.Sharepoint.Client.LocationOnMapEditor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ESRI.ArcGIS.Mapping.Controls;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
    using ESRI.ArcGIS.Mapping.Core;
    using System.ComponentModel;

    /// <summary>
    /// Container / main window for UI hosting Silverlight client configuration and settigns UI.
    /// </summary>
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// The number of errors between XAML bindings and the XAML views.
        /// </summary>
        private int _CurrentErrorsCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainPage"/> class.
        /// </summary>
        /// <param name="parser">Instance of parser for this silverlight client.</param>
        public MainPage(StartupArgumentParser parser)
        {
            this.InitializeComponent();
            // The shared view model is filled from the parsed page settings before the page binds
            // to it, so the first binding sees the stored values.
            ViewModel.Instance.RootSiteUrl = parser.RootSiteUrl;
            ViewModel.Instance.SiteUrl = parser.SiteUrl;
            ViewModel.Instance.Fields = parser.Fields;
            ViewModel.Instance.StartupConfigurationStoreFileUrl = parser.StartupConfigurationStoreFileUrl;
            ViewModel.Instance.HiddenLocationFieldConfigurationFieldClientID = parser.HiddenLocationFieldConfigurationFieldClientID;
            ViewModel.Instance.LocationFieldConfiguration = parser.LocationFieldConfiguration ?? ViewModel.Instance.LocationFieldConfiguration;
            ViewModel.Instance.ConfigurationStore = parser.ConfigurationStore;

            if (ViewModel.Instance.LocationFieldConfiguration != null)
            {
                // Every other property change on the configuration is written back to the page at
                // once. Changes to the two mapping properties are skipped here.
                ViewModel.Instance.LocationFieldConfiguration.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName != "ShapeFieldMapping" && e.PropertyName != "CoordinateFieldsMapping")
                        {
                            ViewModel.Instance.UpdateLocationConfiguration();
                        }
                    };
            }

            if (parser.LocationFieldConfiguration != null && parser.LocationFieldConfiguration.ShapeFieldMapping != null)
            {
                // Only the field names are copied into the view model's own mapping objects, so
                // the editor changes its mappings rather than the parsed configuration's.
                ViewModel.Instance.ShapeFieldMapping.ShapeFieldName = parser.LocationFieldConfiguration.ShapeFieldMapping.ShapeFieldName;
            }

            if (parser.LocationFieldConfiguration != null && parser.LocationFieldConfiguration.CoordinateFieldsMapping != null)
            {
                ViewModel.Instance.CoordinateFieldsMapping.XCoordinateFieldName = parser.LocationFieldConfiguration.CoordinateFieldsMapping.XCoordinateFieldName;
                ViewModel.Instance.CoordinateFieldsMapping.YCoordinateFieldName = parser.LocationFieldConfiguration.CoordinateFieldsMapping.YCoordinateFieldName;
            }

            // Coordinate columns are the default when there is no stored configuration or it has
            // no shape field mapping.
            ViewModel.Instance.UseCoordinateColumns = parser.LocationFieldConfiguration == null || parser.LocationFieldConfiguration.ShapeFieldMapping == null;
            // Any view model property change rewrites the location configuration, so the hidden
            // field stays in step with the editor.
            ViewModel.Instance.PropertyChanged += (s, e) => ViewModel.Instance.UpdateLocationConfiguration();
            this.DataContext = ViewModel.Instance;

            // The disabled mask is not shown while a site column is being added, even if the
            // editor is otherwise disabled.
            if (!parser.IsEnabled && !parser.IsAddingSiteColumn)
            {
                this.recDisabledMask.Visibility = Visibility.Visible;
                this.txtDisabledMessage.Visibility = Visibility.Visible;
                this.txtDisabledMessage.Text = parser.DisabledMessage;
            }

            // This check runs second, so when both conditions hold the not-applicable message
            // replaces the disabled message.
            if (!parser.IsSiteColumnApplicable)
            {
                this.recDisabledMask.Visibility = Visibility.Visible;
                this.txtDisabledMessage.Visibility = Visibility.Visible;
                this.txtDisabledMessage.Text = parser.SiteColumenNotApplicableMessage;
            }
        }
    
        /// <summary>
        /// Router for frame control to show active link and inactive link visual states.
        /// </summary>
        /// <param name="sender">Instance that triggered event.</param>
        /// <param name="e">Event arguments.</param>
        private void ContentFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            foreach (UIElement child in this.LinksStackPanel.Children)
            {
                HyperlinkButton hlb = child as HyperlinkButton;
                if (hlb != null && hlb.NavigateUri != null)
                {
                    // The frame's URI is compared as a string with each link's target, so only the
                    // link for the current page is shown as active.
                    if (hlb.NavigateUri.ToString().Equals(e.Uri.ToString()))
                    {
                        VisualStateManager.GoToState(hlb, "ActiveLink", true);                                
                    }
                    else
                    {
                        VisualStateManager.GoToState(hlb, "InactiveLink", true);
                    }
                }
            }
        }

        /// <summary>
        /// Error handling for frame navigation failure to show exception description.
        /// </summary>
        /// <param name="sender">Instance that triggered event.</param>
        /// <param name="e">Event arguments.</param>
        private void ContentFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            // The failure is marked handled so it does not reach the application-wide unhandled
            // exception handler.
            e.Handled = true;
            if (e.Exception != null)
            {
                ESRI.ArcGIS.Mapping.Controls.Logger.Instance.LogError(e.Exception);
                MessageBoxDialog.Show(e.Exception.Message, null, true);
            }
        }
        
        /// <summary>
        /// Navigates to frame to load a specified URI as a new page.
        /// </summary>
        /// <param name="uri">Page URL.</param>
        public void NavigateToUrl(Uri uri)
        {
            if (this.ContentFrame != null)
            {
                this.ContentFrame.Navigate(uri);
            }
        }
        
        /// <summary>
        /// Increments and decrements the number of errors between 
        /// XAML bindings and the LayoutRoot.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="e">Event Arguments</param>
        private void LayoutRoot_BindingValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                this._CurrentErrorsCount++;
            }
            else if (e.Action == ValidationErrorEventAction.Removed)
            {
                this._CurrentErrorsCount--;
            }
        }
    }
}
