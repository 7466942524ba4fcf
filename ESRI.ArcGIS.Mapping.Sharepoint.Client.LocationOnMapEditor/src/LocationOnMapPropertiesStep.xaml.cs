namespace ESRI.ArcGIS.Mapping.Sharepoint.Client.LocationOnMapEditor
{
    using System.Windows.Controls;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
    using ESRI.ArcGIS.Mapping.Core;

    /// <summary>
    /// Page for geolocation properties.
    /// </summary>
    public partial class LocationOnMapPropertiesStep : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocationOnMapPropertiesStep"/> class.
        /// </summary>
        public LocationOnMapPropertiesStep()
        {
            this.InitializeComponent();
            // The control gets the shared configuration instance, so its edits reach the view
            // model and set off its change handlers.
            if (this.LocationOnMapPropertiesControl != null && ViewModel.Instance.LocationFieldConfiguration != null)
            {
                this.LocationOnMapPropertiesControl.Configuration = ViewModel.Instance.LocationFieldConfiguration;
            }
        }
    }
}
