/*
 * A busy indicator the client apps place over a page while data loads; its template (in
 * Themes/Generic.xaml) turns for as long as the control is shown.
 */
using System.Windows.Controls;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public class Spinner : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Spinner"/> class.
        /// </summary>
        public Spinner()
        {
            DefaultStyleKey = typeof(Spinner);
        }
    }
}
