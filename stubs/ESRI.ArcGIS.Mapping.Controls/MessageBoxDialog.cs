// Stand-in for the mapping framework's message box: shows the message in WPF's message box and reports the button it
// was closed with to the handler given.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Windows;

    public static class MessageBoxDialog
    {
        public static void Show(string message)
        {
            Show(message, null, true);
        }

        public static void Show(string message, string caption, MessageBoxButton button)
        {
            Show(message, caption, button, null, true);
        }

        public static void Show(string message, string caption, MessageBoxButton button, MessageBoxClosedEventHandler closed)
        {
            Show(message, caption, button, closed, true);
        }

        public static void Show(string message, string caption, MessageBoxButton button, MessageBoxClosedEventHandler closed, bool isModal)
        {
            MessageBoxResult result = MessageBox.Show(message, caption ?? string.Empty, button);
            if (closed != null)
                closed(null, new MessageBoxClosedArgs { Result = result });
        }

        public static void Show(string message, MessageBoxClosedEventHandler closed, bool isModal)
        {
            MessageBoxResult result = MessageBox.Show(message);
            if (closed != null)
                closed(null, new MessageBoxClosedArgs { Result = result });
        }
    }
}
