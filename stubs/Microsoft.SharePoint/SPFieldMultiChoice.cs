// Stand-in for a multi-choice field (in-memory farm): the choices are kept in the schema's CHOICES element;
// changes to Choices are written there by Update, as in SharePoint.
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPFieldMultiChoice : SPField
    {
        private StringCollection choices;

        public SPFieldMultiChoice(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "MultiChoice"); }

        public SPFieldMultiChoice(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.MultiChoice; } }

        public StringCollection Choices
        {
            get
            {
                if (choices == null)
                {
                    choices = new StringCollection();
                    foreach (XElement c in Schema.Elements("CHOICES").Elements("CHOICE"))
                        choices.Add(c.Value);
                }
                return choices;
            }
        }

        internal void SetChoices(StringCollection values)
        {
            Schema.Elements("CHOICES").Remove();
            Schema.Add(new XElement("CHOICES", values.Cast<string>().Select(v => new XElement("CHOICE", v))));
            choices = null;
        }

        public override void Update()
        {
            if (choices != null)
                SetChoices(choices);
        }
    }
}
