/*
 * Startup options for the map widget. EmitDefaultValue false leaves out members equal to their
 * type default, so false flags and a null color set are not written.
 */
using System.Runtime.Serialization;
using ESRI.ArcGIS.Mapping.Core;


namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    [DataContract]
    public class MapWebPartStartupOptions
    {
        [DataMember(EmitDefaultValue = false)]
        public bool FilterByMapExtent { get; set; }

        /// <summary>
        /// Starts true when constructed. Because false is the default value for bool, it is written
        /// only while it stays true.
        /// </summary>
        private bool autoScrollToRow = true;
        [DataMember(EmitDefaultValue = false)]
        public bool AutoScrollToRow
        {
            get { return autoScrollToRow; }
            set { autoScrollToRow = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public ApplicationColorSet ApplicationColorSet { get; set; }
    }
}
