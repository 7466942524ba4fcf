// Stand-in for a content type's reference to a field (in-memory farm).
using System;

namespace Microsoft.SharePoint
{
    public class SPFieldLink
    {
        public SPFieldLink(SPField field)
        {
            Id = field.Id;
            Name = field.InternalName;
            DisplayName = field.Title;
            Required = field.Required;
            Hidden = field.Hidden;
        }

        public Guid Id { get; }

        public string Name { get; }

        public string DisplayName { get; set; }

        public bool Required { get; set; }

        public bool Hidden { get; set; }
    }
}
