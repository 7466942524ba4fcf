// Stand-in for the mapping framework's message box: shows the message in WPF's message box and reports the button it
// was closed with to the handler given.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Windows;

    public static class MessageBoxDialog
    {
        public static void Show(string message, MessageBoxClosedEventHandler closed, bool isModal)
        {
            MessageBoxResult result = MessageBox.Show(message);
            if (closed != null)
                closed(null, new MessageBoxClosedArgs { Result = result });
        }
    }
}
