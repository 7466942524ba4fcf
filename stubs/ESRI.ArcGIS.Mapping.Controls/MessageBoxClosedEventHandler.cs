// Stand-in for the mapping framework: called when a message box has been closed.
namespace ESRI.ArcGIS.Mapping.Controls
{
    public delegate void MessageBoxClosedEventHandler(object sender, MessageBoxClosedArgs e);
}
