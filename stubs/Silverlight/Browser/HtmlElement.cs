// Stand-in for an element of the hosting page: it keeps its id, tag, attributes, properties and children as the host
// and the application set them.
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public class HtmlElement : ScriptObject
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<HtmlElement> children = new List<HtmlElement>();

        internal HtmlElement(string tagName)
        {
            TagName = tagName;
        }

        public string Id { get; set; }

        public string TagName { get; private set; }

        internal HtmlElement Parent { get; private set; }

        public void AppendChild(HtmlElement element)
        {
            if (element.Parent != null)
                element.Parent.children.Remove(element);
            element.Parent = this;
            children.Add(element);
        }

        public string GetAttribute(string name)
        {
            lock (attributes)
            {
                string value;
                return attributes.TryGetValue(name, out value) ? value : null;
            }
        }

        public void SetAttribute(string name, string value)
        {
            lock (attributes)
                attributes[name] = value;
        }

        /// <summary>
        /// An input's value property reads its value attribute when script set no other value.
        /// </summary>
        public override object GetProperty(string name)
        {
            object value = base.GetProperty(name);
            if (value == null && string.Equals(name, "value", StringComparison.OrdinalIgnoreCase))
                return GetAttribute(name);
            if (value == null && string.Equals(name, "id", StringComparison.OrdinalIgnoreCase))
                return Id;
            return value;
        }

        internal IEnumerable<HtmlElement> Descendants()
        {
            foreach (HtmlElement child in children)
            {
                yield return child;
                foreach (HtmlElement descendant in child.Descendants())
                    yield return descendant;
            }
        }
    }
}
