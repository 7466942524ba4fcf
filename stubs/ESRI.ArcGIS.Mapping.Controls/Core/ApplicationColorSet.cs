// Stand-in for the mapping framework: the colours of the application's theme.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ApplicationColorSet
    {
        /// <summary>
        /// Whether the application takes its colours from the hosting page's design (theme) instead of these.
        /// </summary>
        [DataMember]
        public bool SyncDesignHostBrushes { get; set; }

        [DataMember]
        public System.Windows.Media.Color BackgroundStartGradientColor { get; set; }

        [DataMember]
        public System.Windows.Media.Color BackgroundEndGradientColor { get; set; }

        [DataMember]
        public System.Windows.Media.Color BackgroundTextColor { get; set; }

        [DataMember]
        public System.Windows.Media.Color AccentColor { get; set; }

        [DataMember]
        public System.Windows.Media.Color AccentTextColor { get; set; }

        [DataMember]
        public System.Windows.Media.Color SelectionColor { get; set; }

        [DataMember]
        public System.Windows.Media.Color SelectionOutlineColor { get; set; }

        /// <summary>
        /// Drops the chosen colours, so that the application shows its default ones again.
        /// </summary>
        public void RestoreDefaultsColorsToApplication()
        {
            BackgroundStartGradientColor = BackgroundEndGradientColor = BackgroundTextColor = AccentColor = AccentTextColor
                = SelectionColor = SelectionOutlineColor = default(System.Windows.Media.Color);
        }
    }
}
