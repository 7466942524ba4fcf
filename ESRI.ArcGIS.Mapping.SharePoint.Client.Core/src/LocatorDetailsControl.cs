using System.Windows.Controls;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// Class that displays a locator UI. The associated template is used to edit the properties of the locator
    /// </summary>
    public class LocatorDetailsControl : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocatorDetailsControl"/> class.
        /// </summary>
        public LocatorDetailsControl()
        {
            DefaultStyleKey = typeof(LocatorDetailsControl);
        }
    }
}
