// Stand-in for the mapping framework's error display: shows its data context (an error) and raises Completed when
// the user closes it.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Controls;

    public class ErrorDisplay : Control
    {
        public ErrorDisplay()
        {
            MaxWidth = 600;
        }

        public event EventHandler Completed;

        public void Close()
        {
            EventHandler handler = Completed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
