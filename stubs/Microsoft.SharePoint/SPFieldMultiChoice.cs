// Stand-in for a multi-choice field (in-memory farm): the choices are kept in the schema's CHOICES element.
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// SharePoint's public Choices collection is not offered; choices are set only through
    /// SetChoices.
    /// </summary>
    public class SPFieldMultiChoice : SPField
    {
        public SPFieldMultiChoice(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "MultiChoice"); }

        public SPFieldMultiChoice(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.MultiChoice; } }

        internal void SetChoices(StringCollection values)
        {
            Schema.Elements("CHOICES").Remove();
            Schema.Add(new XElement("CHOICES", values.Cast<string>().Select(v => new XElement("CHOICE", v))));
        }
    }
}
