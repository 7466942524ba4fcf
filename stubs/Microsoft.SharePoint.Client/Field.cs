// Stand-in for a list field in the client object model: the values of the server field.
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Unread values are null here; the client library throws for properties not loaded.
    /// </summary>
    public class Field : ClientObject
    {
        private readonly Func<SPField> resolve;

        internal Field(ClientContext context, Func<SPField> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        public string Title { get; private set; }

        public string InternalName { get; private set; }

        public string SchemaXml { get; private set; }

        public string TypeAsString { get; private set; }

        internal override void Retrieve()
        {
            SPField field = resolve();
            Title = field.Title;
            InternalName = field.InternalName;
            SchemaXml = field.SchemaXml;
            TypeAsString = field.TypeAsString;
        }
    }
}
