// Stand-in for an activated feature (in-memory farm). A host activating a feature creates one over its parent
// (SPSite for a site-scoped feature, SPWeb for a web-scoped one) and hands it to the receiver in
// SPFeatureReceiverProperties.
using System;

namespace Microsoft.SharePoint
{
    public class SPFeature
    {
        public SPFeature(object parent, Guid definitionId)
        {
            Parent = parent;
            DefinitionId = definitionId;
        }

        public object Parent { get; }

        public Guid DefinitionId { get; }
    }
}
