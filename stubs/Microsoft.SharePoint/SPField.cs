// Stand-in for a SharePoint field (in-memory farm). The field is its schema: every property reads and writes an
// attribute of the <Field> element that SchemaXml returns, so a field added as XML keeps what it was given.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPField
    {
        internal XElement Schema;

        public SPField(SPFieldCollection fields, string fieldName)
        {
            ParentFields = fields;
            Schema = new XElement("Field", new XAttribute("ID", "{" + Guid.NewGuid() + "}"), new XAttribute("Type", "Text"),
                new XAttribute("Name", fieldName), new XAttribute("DisplayName", fieldName));
        }

        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            ParentFields = fields;
            Schema = new XElement("Field", new XAttribute("ID", "{" + Guid.NewGuid() + "}"), new XAttribute("Type", typeName),
                new XAttribute("DisplayName", displayName));
        }

        internal SPFieldCollection ParentFields { get; set; }

        // The built-in type a subclass stands for, used when the type name is a custom one.
        internal virtual SPFieldType BaseType { get { return SPFieldType.Invalid; } }

        internal string Attr(string name)
        {
            XAttribute a = Schema.Attribute(name);
            return a == null ? null : a.Value;
        }

        internal void SetAttr(string name, string value)
        {
            Schema.SetAttributeValue(name, value);
        }

        internal bool BoolAttr(string name)
        {
            return string.Equals(Attr(name), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        internal void SetBoolAttr(string name, bool value)
        {
            SetAttr(name, value ? "TRUE" : "FALSE");
        }

        public Guid Id
        {
            get
            {
                string id = Attr("ID");
                if (string.IsNullOrEmpty(id))
                {
                    id = "{" + Guid.NewGuid() + "}";
                    SetAttr("ID", id);
                }
                return new Guid(id);
            }
        }

        public string InternalName { get { return Attr("Name"); } }

        public string StaticName { get { return Attr("StaticName") ?? Attr("Name"); } set { SetAttr("StaticName", value); } }

        public string Title { get { return Attr("DisplayName") ?? Attr("Name"); } set { SetAttr("DisplayName", value); } }

        public string TypeAsString { get { return Attr("Type"); } }

        public string TypeDisplayName { get { return TypeAsString; } }

        public SPFieldType Type
        {
            get
            {
                SPFieldType type;
                if (Enum.TryParse(TypeAsString, true, out type) && !TypeAsString.All(char.IsDigit))
                    return type;
                return BaseType;
            }
            set { SetAttr("Type", value.ToString()); }
        }

        public bool Required { get { return BoolAttr("Required"); } set { SetBoolAttr("Required", value); } }

        public bool Hidden { get { return BoolAttr("Hidden"); } set { SetBoolAttr("Hidden", value); } }

        public bool ReadOnlyField { get { return BoolAttr("ReadOnly"); } set { SetBoolAttr("ReadOnly", value); } }

        public string Description { get { return Attr("Description"); } set { SetAttr("Description", value); } }

        public string Group { get { return Attr("Group"); } set { SetAttr("Group", value); } }

        public string DefaultValue
        {
            get
            {
                XElement d = Schema.Element("Default");
                return d == null ? null : d.Value;
            }
            set
            {
                Schema.Elements("Default").Remove();
                if (value != null)
                    Schema.Add(new XElement("Default", value));
            }
        }

        public string SchemaXml
        {
            get { return Schema.ToString(SaveOptions.DisableFormatting); }
            set
            {
                XElement parsed = XElement.Parse(value);
                if (parsed.Attribute("Name") == null && InternalName != null)
                    parsed.SetAttributeValue("Name", InternalName);
                if (parsed.Attribute("ID") == null)
                    parsed.SetAttributeValue("ID", "{" + Id + "}");
                Schema = parsed;
            }
        }

        public SPList ParentList { get { return ParentFields == null ? null : ParentFields.List; } }

        public virtual void Update()
        {
            OnUpdated();
        }

        // Called after the field is saved; a custom field type overrides it.
        public virtual void OnUpdated()
        {
        }

        // Called after the field is added to a collection; a custom field type overrides it.
        public virtual void OnAdded(SPAddFieldOptions op)
        {
        }

        // The control that shows the field on list forms.
        public virtual Microsoft.SharePoint.WebControls.BaseFieldControl FieldRenderingControl
        {
            get { return new Microsoft.SharePoint.WebControls.BaseFieldControl { FieldName = InternalName }; }
        }

        // Where the field comes from: the list it was made in, or the web for a site column.
        public string SourceId
        {
            get
            {
                if (Attr("SourceID") != null)
                    return Attr("SourceID");
                if (ParentList != null)
                    return "{" + ParentList.ID + "}";
                return ParentFields != null && ParentFields.Web != null ? "{" + ParentFields.Web.ID + "}" : null;
            }
        }

        // A custom property kept in the field's Customization element; null when not set.
        public object GetCustomProperty(string propertyName)
        {
            XElement property = Schema.Elements("Customization").Elements("ArrayOfProperty").Elements("Property")
                .FirstOrDefault(p => (string)p.Element("Name") == propertyName);
            return property == null || property.Element("Value") == null ? null : property.Element("Value").Value;
        }

        // Sets an attribute of the field's schema (SharePoint keeps this non-public; custom field types call it by reflection).
        internal void SetFieldAttributeValue(string attributeName, string value)
        {
            SetAttr(attributeName, value);
        }

        internal string GetFieldAttributeValue(string attributeName)
        {
            return Attr(attributeName);
        }

        public void Delete()
        {
            if (ParentFields != null)
                ParentFields.Delete(InternalName);
        }

        public virtual object GetFieldValue(string value)
        {
            return value;
        }

        public virtual string GetFieldValueAsText(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is double)
                return ((double)value).ToString(CultureInfo.CurrentCulture);
            return value.ToString();
        }

        // How a value set on an item is kept, the way SharePoint reads it back from its store.
        internal virtual object ToStored(object value)
        {
            return value;
        }

        internal virtual void OnAdded()
        {
        }
    }
}
