// Stand-in for the mapping client application's right-to-left helper: sets the application's root visual to flow
// right to left when the current UI culture is written that way.
namespace ESRI.ArcGIS.Client.Application.Layout
{
    using System.Globalization;
    using System.Windows;

    public class RTLHelper
    {
        public FlowDirection FlowDirection { get; private set; }

        public void UpdateFlowDirection()
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            FrameworkElement root = System.Windows.Application.Current == null ? null : System.Windows.Application.Current.MainWindow;
            if (root != null)
                root.FlowDirection = FlowDirection;
        }
    }
}
