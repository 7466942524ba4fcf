// Stand-in for a window of the hosting page: its script properties and functions are those the host sets on it; the
// page's window gives the page's document.
namespace System.Windows.Browser
{
    public class HtmlWindow : ScriptObject
    {
        private readonly HtmlDocument document;

        internal HtmlWindow(HtmlDocument document)
        {
            this.document = document;
        }

        public override object GetProperty(string name)
        {
            if (name == "document" && document != null)
                return document;
            return base.GetProperty(name);
        }
    }
}
