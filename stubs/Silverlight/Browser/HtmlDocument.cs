// Stand-in for the hosting page's document: a tree of elements under the html element, searched by id and by tag.
using System.Linq;

namespace System.Windows.Browser
{
    public class HtmlDocument : ScriptObject
    {
        internal HtmlDocument()
        {
            DocumentElement = new HtmlElement("html");
            Body = new HtmlElement("body");
            DocumentElement.AppendChild(Body);
        }

        public HtmlElement DocumentElement { get; private set; }

        public HtmlElement Body { get; private set; }

        /// <summary>
        /// The page's cookies as the browser gives them ("name=value; name2=value2"); the host fills it.
        /// </summary>
        public string Cookies { get; set; }

        public HtmlElement CreateElement(string tagName)
        {
            return new HtmlElement(tagName);
        }

        public HtmlElement GetElementById(string id)
        {
            return DocumentElement.Descendants().FirstOrDefault(e => e.Id == id);
        }

        public ScriptObjectCollection GetElementsByTagName(string tagName)
        {
            return new ScriptObjectCollection(DocumentElement.Descendants()
                .Where(e => string.Equals(e.TagName, tagName, StringComparison.OrdinalIgnoreCase)));
        }

        public override object GetProperty(string name)
        {
            if (name == "body")
                return Body;
            if (name == "documentElement")
                return DocumentElement;
            return base.GetProperty(name);
        }
    }
}
