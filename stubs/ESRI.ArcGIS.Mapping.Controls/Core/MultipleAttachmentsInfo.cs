// Stand-in for the mapping framework: the attachments of a feature, as link addresses and their display texts.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;

    public class MultipleAttachmentsInfo
    {
        public IEnumerable<string> LinkUrls { get; set; }

        public IEnumerable<string> DisplayTextValues { get; set; }
    }
}
