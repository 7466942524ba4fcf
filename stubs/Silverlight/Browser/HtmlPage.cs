// Stand-in for Silverlight's access to the hosting page: one in-memory page (window, document, the plug-in's element)
// that the host fills and the application reads and writes; objects the application registers become properties of
// the plug-in's script content.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static readonly HtmlDocument document = new HtmlDocument();
        private static readonly HtmlWindow window = new HtmlWindow(document);
        private static readonly HtmlElement plugin;

        static HtmlPage()
        {
            plugin = new HtmlElement("object");
            plugin.SetProperty("content", new ScriptObject());
            document.Body.AppendChild(plugin);
        }

        /// <summary>
        /// True while the application runs inside a page, which the in-memory page always is.
        /// </summary>
        public static bool IsEnabled
        {
            get { return true; }
        }

        public static HtmlDocument Document
        {
            get { return document; }
        }

        public static HtmlWindow Window
        {
            get { return window; }
        }

        /// <summary>
        /// The object element that holds the application; the host gives it its id.
        /// </summary>
        public static HtmlElement Plugin
        {
            get { return plugin; }
        }

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            if (string.IsNullOrEmpty(scriptKey))
                throw new ArgumentException("scriptKey");
            if (instance == null)
                throw new ArgumentNullException("instance");
            ((ScriptObject)plugin.GetProperty("content")).SetProperty(scriptKey, new ScriptObject(instance));
        }
    }
}
