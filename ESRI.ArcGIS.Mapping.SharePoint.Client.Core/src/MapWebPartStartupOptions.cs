/*
 * Holds the map web part's startup options: filtering by map extent, auto-scrolling to a row and
 * an application color set.
 */
using System.Runtime.Serialization;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [DataContract]
    public class MapWebPartStartupOptions
    {
        /// <summary>
        /// Makes AutoScrollToRow start true on a newly constructed object. Because EmitDefaultValue
        /// = false omits values equal to the type default, a true value is written, while false is
        /// left out like FilterByMapExtent.
        /// </summary>
        private bool autoScrollToRow = true;

        [DataMember(EmitDefaultValue = false)]
        public bool FilterByMapExtent { get; set; }

        [DataMember(EmitDefaultValue= false)]
        public bool AutoScrollToRow {
            get { return autoScrollToRow; }
            set { autoScrollToRow = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public ApplicationColorSet ApplicationColorSet { get; set; }
    }
}
