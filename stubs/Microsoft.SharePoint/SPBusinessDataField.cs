// Stand-in for an external data (Business Data) field (in-memory farm). When it is added to a list it adds, as
// SharePoint does, a hidden related field for the encoded entity id and one text field per secondary field,
// named "<title>: <secondary field>".
using System;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPBusinessDataField : SPField
    {
        public SPBusinessDataField(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "BusinessData"); }

        public SPBusinessDataField(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public string EntityNamespace { get { return Attr("EntityNamespace"); } set { SetAttr("EntityNamespace", value); } }

        public string EntityName { get { return Attr("EntityName"); } set { SetAttr("EntityName", value); } }

        public string SystemInstanceName { get { return Attr("SystemInstance"); } set { SetAttr("SystemInstance", value); } }

        public string BdcFieldName { get { return Attr("BdcField"); } set { SetAttr("BdcField", value); } }

        public bool HasActions { get { return BoolAttr("HasActions"); } set { SetBoolAttr("HasActions", value); } }

        public string RelatedField { get { return Attr("RelatedField"); } set { SetAttr("RelatedField", value); } }

        public string[] GetSecondaryFieldsNames()
        {
            string names = Attr("SecondaryFieldBdcNames");
            return string.IsNullOrEmpty(names) ? new string[0] : names.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        }

        public void SetSecondaryFieldsNames(string[] fieldNames)
        {
            SetAttr("SecondaryFieldBdcNames", string.Join(":", (fieldNames ?? new string[0]).Select(Uri.EscapeDataString)));
        }

        internal override object ToStored(object value)
        {
            return value == null ? null : value.ToString();
        }

        internal override void OnAdded()
        {
            SPFieldCollection fields = ParentFields;
            if (string.IsNullOrEmpty(RelatedField))
                RelatedField = InternalName + "_ID";
            if (!fields.ContainsField(RelatedField))
            {
                SPField related = fields.AddInternal(new SPFieldText(fields, "Text", RelatedField), RelatedField);
                related.Hidden = true;
            }
            foreach (string secondary in GetSecondaryFieldsNames())
            {
                string title = Title + ": " + secondary;
                if (!fields.ContainsField(title))
                    fields.AddInternal(new SPFieldText(fields, "Text", title), null);
            }
        }
    }
}
