// Stand-in for the plug-in's content area: full-screen mode maximises the application's main window without its frame.
namespace System.Windows.Interop
{
    public sealed class Content
    {
        private bool isFullScreen;

        internal Content()
        {
        }

        public event EventHandler FullScreenChanged;

        public bool IsFullScreen
        {
            get { return isFullScreen; }
            // Any call takes effect here; Silverlight in a browser ignores it outside a
            // user-initiated event.
            set
            {
                if (isFullScreen == value)
                    return;
                isFullScreen = value;
                Window window = Application.Current != null ? Application.Current.MainWindow : null;
                if (window != null)
                {
                    window.WindowStyle = value ? WindowStyle.None : WindowStyle.SingleBorderWindow;
                    window.WindowState = value ? WindowState.Maximized : WindowState.Normal;
                }
                EventHandler handler = FullScreenChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
    }
}
