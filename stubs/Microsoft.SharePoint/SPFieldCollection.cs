// Stand-in for a list's field collection (in-memory farm). Fields are found by display, internal or static name;
// a field added by display name gets an internal name the way SharePoint makes one (non-letters encoded as
// _xHHHH_, cut to 32 characters, made unique). Custom field types that a host registers with
// SPFarm.Local.RegisterFieldType are created as their own class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Fields are created by CreateNewField and stored through AddInternal; custom field classes
    /// come from the farm's registry here rather than from the field type definition files that
    /// SharePoint reads.
    /// </summary>
    public class SPFieldCollection : IEnumerable
    {
        internal readonly List<SPField> Store = new List<SPField>();

        internal SPFieldCollection(SPList list, SPWeb web)
        {
            List = list;
            Web = web;
        }

        public SPList List { get; }

        public SPWeb Web { get; }

        public int Count { get { return Store.Count; } }

        public SPField this[int index] { get { return Store[index]; } }

        // By display name, as SharePoint's indexer does.
        public SPField this[string strDisplayName]
        {
            get
            {
                SPField f = Store.FirstOrDefault(x => string.Equals(x.Title, strDisplayName, StringComparison.Ordinal))
                            ?? Store.FirstOrDefault(x => string.Equals(x.Title, strDisplayName, StringComparison.OrdinalIgnoreCase));
                if (f == null)
                    throw new ArgumentException("Value does not fall within the expected range. (field " + strDisplayName + ")");
                return f;
            }
        }

        public SPField this[Guid id]
        {
            get
            {
                SPField f = Store.FirstOrDefault(x => x.Id == id);
                if (f == null)
                    throw new ArgumentException("Value does not fall within the expected range. (field " + id + ")");
                return f;
            }
        }

        internal SPField Find(string name)
        {
            if (name == null)
                return null;
            return Store.FirstOrDefault(x => string.Equals(x.InternalName, name, StringComparison.Ordinal))
                   ?? Store.FirstOrDefault(x => string.Equals(x.Title, name, StringComparison.Ordinal))
                   ?? Store.FirstOrDefault(x => string.Equals(x.StaticName, name, StringComparison.Ordinal))
                   ?? Store.FirstOrDefault(x => string.Equals(x.InternalName, name, StringComparison.OrdinalIgnoreCase))
                   ?? Store.FirstOrDefault(x => string.Equals(x.Title, name, StringComparison.OrdinalIgnoreCase));
        }

        public SPField GetField(string strName)
        {
            SPField f = Find(strName);
            if (f == null)
                throw new ArgumentException("Value does not fall within the expected range. (field " + strName + ")");
            return f;
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField f = Store.FirstOrDefault(x => string.Equals(x.InternalName, strName, StringComparison.Ordinal));
            if (f == null)
                throw new ArgumentException("Value does not fall within the expected range. (field " + strName + ")");
            return f;
        }

        public bool ContainsField(string fieldName)
        {
            return Find(fieldName) != null;
        }

        public bool Contains(Guid id)
        {
            return Store.Any(x => x.Id == id);
        }

        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            SPField field = CreateNewField(type.ToString(), strDisplayName);
            field.Required = bRequired;
            return Add(field);
        }

        public string Add(string strDisplayName, SPFieldType type, bool bRequired, bool bCompactName, StringCollection choices)
        {
            SPField field = CreateNewField(type.ToString(), strDisplayName);
            field.Required = bRequired;
            SPFieldMultiChoice choice = field as SPFieldMultiChoice;
            if (choice != null && choices != null)
                choice.SetChoices(choices);
            return Add(field);
        }

        public string Add(SPField field)
        {
            CheckTitle(field.Title);
            return AddInternal(field, null).InternalName;
        }

        private void CheckTitle(string title)
        {
            if (Store.Any(x => string.Equals(x.Title, title, StringComparison.OrdinalIgnoreCase) && !x.ReadOnlyField))
                throw new SPException("A duplicate field name \"" + title + "\" was found.");
        }

        public string AddFieldAsXml(string strXml)
        {
            return AddFieldAsXml(strXml, false, SPAddFieldOptions.Default);
        }

        // The Name attribute becomes the internal name when given, else one is made from DisplayName.
        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            XElement schema = XElement.Parse(schemaXml);
            string type = (string)schema.Attribute("Type") ?? "Text";
            string display = (string)schema.Attribute("DisplayName") ?? (string)schema.Attribute("Name");
            // The Name attribute is used as the internal name whatever op holds, whereas
            // SharePoint takes the internal name from DisplayName unless
            // SPAddFieldOptions.AddFieldInternalNameHint is set.
            string name = (string)schema.Attribute("Name") ?? (string)schema.Attribute("StaticName");
            SPField field = CreateNewField(type, display);
            schema.SetAttributeValue("Name", null);
            if (schema.Attribute("ID") == null)
                schema.SetAttributeValue("ID", "{" + Guid.NewGuid() + "}");
            if (schema.Attribute("DisplayName") == null)
                schema.SetAttributeValue("DisplayName", display);
            field.Schema = schema;
            CheckTitle(display);
            SPField added = AddInternal(field, name);
            // Of the options, only AddFieldToDefaultView has an effect in this stub, whereas
            // SharePoint also acts on others such as AddToAllContentTypes.
            if ((addToDefaultView || (op & SPAddFieldOptions.AddFieldToDefaultView) != 0) && List != null && List.DefaultView != null)
            {
                List.DefaultView.ViewFields.Add(added.InternalName);
                List.DefaultView.Update();
            }
            return added.Title;
        }

        // Creates a field object of the class that stands for the type name, not yet added.
        public SPField CreateNewField(string typeName, string displayName)
        {
            Type custom = SPFarm.Local.FindFieldType(typeName);
            if (custom != null)
                return (SPField)Activator.CreateInstance(custom, this, typeName, displayName);
            switch (typeName)
            {
                case "Text": return new SPFieldText(this, typeName, displayName);
                case "Note": return new SPFieldMultiLineText(this, typeName, displayName);
                case "Number":
                case "Currency":
                case "Integer":
                case "Counter": return new SPFieldNumber(this, typeName, displayName);
                case "Boolean": return new SPFieldBoolean(this, typeName, displayName);
                case "DateTime": return new SPFieldDateTime(this, typeName, displayName);
                case "Choice": return new SPFieldChoice(this, typeName, displayName);
                case "MultiChoice": return new SPFieldMultiChoice(this, typeName, displayName);
                case "URL": return new SPFieldUrl(this, typeName, displayName);
                case "Lookup": return new SPFieldLookup(this, typeName, displayName);
                case "User": return new SPFieldUser(this, typeName, displayName);
                case "BusinessData": return new SPBusinessDataField(this, typeName, displayName);
                default: return new SPField(this, typeName, displayName);
            }
        }

        internal SPField AddInternal(SPField field, string internalName)
        {
            if (string.IsNullOrEmpty(field.Title) && string.IsNullOrEmpty(internalName))
                throw new ArgumentException("A field needs a name.");
            string name = internalName ?? field.InternalName ?? MakeInternalName(field.Title);
            if (Store.Any(x => string.Equals(x.InternalName, name, StringComparison.OrdinalIgnoreCase)))
            {
                if (internalName != null)
                    throw new SPException("A duplicate field name \"" + name + "\" was found.");
                name = MakeUnique(name);
            }
            field.SetAttr("Name", name);
            if (field.Attr("StaticName") == null)
                field.SetAttr("StaticName", name);
            if (field.Attr("DisplayName") == null)
                field.SetAttr("DisplayName", name);
            field.ParentFields = this;
            Store.Add(field);
            field.OnAdded();
            field.OnAdded(SPAddFieldOptions.Default);
            return field;
        }

        public void Delete(string strName)
        {
            SPField f = GetField(strName);
            Store.Remove(f);
            if (List != null)
            {
                foreach (SPItemRow row in List.RowStore)
                    row.Values.Remove(f.InternalName);
            }
        }

        private static string MakeInternalName(string displayName)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in displayName)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_')
                    sb.Append(c);
                else
                    sb.Append("_x").Append(((int)c).ToString("x4")).Append('_');
            }
            string name = sb.ToString();
            return name.Length > 32 ? name.Substring(0, 32) : name;
        }

        private string MakeUnique(string name)
        {
            for (int i = 0; ; i++)
            {
                string candidate = (name.Length > 31 ? name.Substring(0, 31) : name) + i;
                if (!Store.Any(x => string.Equals(x.InternalName, candidate, StringComparison.OrdinalIgnoreCase)))
                    return candidate;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Store.ToList().GetEnumerator();
        }
    }
}
