// Stand-in for a multi-line text (Note) field (in-memory farm).
namespace Microsoft.SharePoint
{
    /// <summary>
    /// Unlike SharePoint's class, it offers RichText but no NumberOfLines or AppendOnly.
    /// </summary>
    public class SPFieldMultiLineText : SPField
    {
        public SPFieldMultiLineText(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "Note"); }

        public SPFieldMultiLineText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.Note; } }

        public bool RichText { get { return BoolAttr("RichText"); } set { SetBoolAttr("RichText", value); } }

        internal override object ToStored(object value)
        {
            return value == null ? null : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
