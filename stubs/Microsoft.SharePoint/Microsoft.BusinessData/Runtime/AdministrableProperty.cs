// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a property an administrator can set on a LOB system.
using System;

namespace Microsoft.BusinessData.Runtime
{
    public class AdministrableProperty
    {
        public AdministrableProperty(string name, string description, Type type, bool isRequired, bool isSecret)
        {
            Name = name;
            Description = description;
            Type = type;
            IsRequired = isRequired;
            IsSecret = isSecret;
        }

        public string Name { get; }

        public string Description { get; }

        public Type Type { get; }

        public bool IsRequired { get; }

        public bool IsSecret { get; }
    }
}
