// Stand-in for the mapping client API's application extensibility: a command shown as a toggle button.
namespace ESRI.ArcGIS.Client.Extensibility
{
    public interface IToggleCommand : System.Windows.Input.ICommand
    {
        bool IsChecked();
    }
}
