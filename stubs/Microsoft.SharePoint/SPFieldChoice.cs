// Stand-in for a choice field (in-memory farm).
namespace Microsoft.SharePoint
{
    public class SPFieldChoice : SPFieldMultiChoice
    {
        public SPFieldChoice(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "Choice"); }

        public SPFieldChoice(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        // Whether users may type a value that is not one of the choices.
        public bool FillInChoice { get { return BoolAttr("FillInChoice"); } set { SetBoolAttr("FillInChoice", value); } }

        internal override SPFieldType BaseType { get { return SPFieldType.Choice; } }

        internal override object ToStored(object value)
        {
            return value == null ? null : value.ToString();
        }
    }
}
