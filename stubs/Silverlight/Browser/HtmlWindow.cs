// Stand-in for the hosting page's window: its script properties and functions are those the host sets on it.
namespace System.Windows.Browser
{
    public class HtmlWindow : ScriptObject
    {
        internal HtmlWindow()
        {
        }

        public override object GetProperty(string name)
        {
            if (name == "document")
                return HtmlPage.Document;
            return base.GetProperty(name);
        }
    }
}
