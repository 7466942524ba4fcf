// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): reads BDC model XML by local names, whatever its namespace.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal static class BdcXml
    {
        internal static IEnumerable<XElement> Children(XElement e, string name)
        {
            return e == null ? Enumerable.Empty<XElement>() : e.Elements().Where(x => x.Name.LocalName == name);
        }

        internal static IEnumerable<XElement> Children(XElement e, string list, string item)
        {
            return Children(e, list).SelectMany(l => Children(l, item));
        }

        internal static string Attr(XElement e, string name)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? null : a.Value;
        }

        // The Properties/Property children, each converted to the type its Type attribute names.
        internal static BdcPropertyDictionary Properties(XElement e)
        {
            BdcPropertyDictionary properties = new BdcPropertyDictionary();
            foreach (XElement p in Children(e, "Properties", "Property"))
            {
                string typeName = Attr(p, "Type") ?? "System.String";
                Type type = Type.GetType(typeName, false) ?? typeof(string);
                object value = p.Value;
                if (type == typeof(bool))
                    value = XmlConvert.ToBoolean(p.Value.Trim());
                else if (type != typeof(string))
                    value = Convert.ChangeType(p.Value, type, CultureInfo.InvariantCulture);
                properties[Attr(p, "Name")] = value;
            }
            return properties;
        }
    }
}
