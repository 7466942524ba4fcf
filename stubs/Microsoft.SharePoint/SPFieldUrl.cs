// Stand-in for a hyperlink field (in-memory farm): values are kept as "url, description" strings.
namespace Microsoft.SharePoint
{
    public class SPFieldUrl : SPField
    {
        public SPFieldUrl(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "URL"); }

        public SPFieldUrl(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.URL; } }

        internal override object ToStored(object value)
        {
            return value == null ? null : value.ToString();
        }

        public override object GetFieldValue(string value)
        {
            return value == null ? null : new SPFieldUrlValue(value);
        }
    }
}
