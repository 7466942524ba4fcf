/*
 * Code-behind for a user control that only loads its XAML-defined layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class ConfigureControlsControl : UserControl
    {
        public ConfigureControlsControl()
        {
            InitializeComponent();
        }
    }
}
