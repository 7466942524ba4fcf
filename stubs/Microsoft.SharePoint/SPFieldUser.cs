// Stand-in for a person field (in-memory farm): a user id or SPUser set on an item is kept as "id;#name".
namespace Microsoft.SharePoint
{
    public class SPFieldUser : SPFieldLookup
    {
        public SPFieldUser(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "User"); }

        public SPFieldUser(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.User; } }

        internal override object ToStored(object value)
        {
            SPUser user = value as SPUser;
            if (user == null && value is int && ParentList != null)
                user = ParentList.ParentWeb.SiteUsers.GetByID((int)value);
            if (user != null)
                return user.ID + ";#" + user.Name;
            return base.ToStored(value);
        }
    }
}
