// Stand-in for the mapping client API's application extensibility: the running application, which shows and hides
// windows, and the layer name kept as an attached property on a layer.
namespace ESRI.ArcGIS.Client.Extensibility
{
    using System.Windows;

    public abstract class MapApplication
    {
        private static MapApplication current;

        /// <summary>
        /// The running application; by default a host that keeps the windows shown until they are hidden.
        /// </summary>
        public static MapApplication Current
        {
            get { return current ?? (current = new WindowHost()); }
            set { current = value; }
        }

        public abstract object ShowWindow(string windowTitle, FrameworkElement windowContents, bool isModal = false,
            System.EventHandler<System.ComponentModel.CancelEventArgs> onHidingHandler = null, System.EventHandler onHideHandler = null,
            WindowType windowType = WindowType.Floating);

        public abstract void HideWindow(FrameworkElement windowContents);

        /// <summary>
        /// Keeps the windows shown (content and title) until they are hidden, then calls their hidden handler.
        /// </summary>
        private sealed class WindowHost : MapApplication
        {
            private readonly System.Collections.Generic.Dictionary<FrameworkElement, System.EventHandler> windows =
                new System.Collections.Generic.Dictionary<FrameworkElement, System.EventHandler>();

            public override object ShowWindow(string windowTitle, FrameworkElement windowContents, bool isModal = false,
                System.EventHandler<System.ComponentModel.CancelEventArgs> onHidingHandler = null, System.EventHandler onHideHandler = null,
                WindowType windowType = WindowType.Floating)
            {
                windows[windowContents] = onHideHandler;
                return windowContents;
            }

            public override void HideWindow(FrameworkElement windowContents)
            {
                System.EventHandler onHidden;
                if (windows.TryGetValue(windowContents, out onHidden))
                {
                    windows.Remove(windowContents);
                    if (onHidden != null)
                        onHidden(windowContents, System.EventArgs.Empty);
                }
            }
        }

        public static readonly DependencyProperty LayerNameProperty =
            DependencyProperty.RegisterAttached("LayerName", typeof(string), typeof(MapApplication), new PropertyMetadata(null));

        public static string GetLayerName(Layer layer)
        {
            return layer == null ? null : (string)layer.GetValue(LayerNameProperty);
        }

        public static void SetLayerName(Layer layer, string name)
        {
            if (layer != null)
                layer.SetValue(LayerNameProperty, name);
        }
    }
}
