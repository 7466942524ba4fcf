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
      // A Frame does not pass its DataContext to the page, so the page is handed the shared view
      // model for the template's bindings, and the control its fields and the mapping it writes.
      DataContext = ViewModel.Instance;
      CoordinateFieldsMappingControl.Fields = ViewModel.Instance.Fields;
      CoordinateFieldsMappingControl.MappedCoordinateFields = ViewModel.Instance.CoordinateFieldsMapping;
    }
  }
}
