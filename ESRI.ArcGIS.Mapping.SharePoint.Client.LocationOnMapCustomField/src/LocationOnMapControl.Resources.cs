/*
 * The storyboard that opens and closes the candidate grid, as named in LocationOnMapControl.xaml:
 * a resource of the layout root, and its one animation (the height of the grid's row, which it
 * targets directly, since a storyboard begun from code has no name scope to find the row by name).
 */
using System.Windows.Media.Animation;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public partial class LocationOnMapControl
    {
        private Storyboard ToggleFeatureDataGridStoryboard
        {
            get { return (Storyboard)this.LayoutRoot.Resources["ToggleFeatureDataGridStoryboard"]; }
        }

        private DoubleAnimation FeatureDataGridSizeAnimation
        {
            get
            {
                DoubleAnimation animation = (DoubleAnimation)this.ToggleFeatureDataGridStoryboard.Children[0];
                Storyboard.SetTarget(animation, this.DataGridRow);
                return animation;
            }
        }
    }
}
