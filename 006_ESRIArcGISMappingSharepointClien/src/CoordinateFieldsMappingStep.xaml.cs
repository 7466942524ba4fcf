/*
 * Navigation page that only shows the coordinate fields mapping control.
 */
using System.Windows;
using System.Windows.Controls;

namespace ESRI.ArcGIS.Mapping.Sharepoint.Client.LocationOnMapEditor
{
  public partial class CoordinateFieldsMappingStep : Page
  {
    public CoordinateFieldsMappingStep()
    {
      InitializeComponent();
    }
  }
}
