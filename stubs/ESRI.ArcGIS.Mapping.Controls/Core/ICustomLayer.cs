// Stand-in for the mapping framework: a layer type of its own that writes itself into a map document.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Xml;

    public interface ICustomLayer
    {
        /// <summary>
        /// Writes the layer's element; namespaces maps the document's prefixes to their XML namespaces.
        /// </summary>
        void Serialize(XmlWriter writer, Dictionary<string, string> namespaces);
    }
}
