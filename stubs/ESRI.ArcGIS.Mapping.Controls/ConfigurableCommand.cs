// Stand-in for the mapping framework: what its configurable tool commands share. The command keeps its configuration as
// text; it runs in the view (ViewActionCommand). Configure shows that text in a plain window, where the user may change
// it: OK keeps the change.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ESRI.ArcGIS.Client.Extensibility;

    public abstract class ConfigurableCommand : ViewActionCommand, ISupportsConfiguration
    {
        private string configuration;

        public virtual void Configure()
        {
            var text = new TextBox { Text = configuration ?? string.Empty, AcceptsReturn = true, MinWidth = 300, MinHeight = 150 };
            var ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 5, 0, 0) };
            var window = new StackPanel { Margin = new Thickness(10) };
            window.Children.Add(text);
            window.Children.Add(ok);
            ok.Click += (o, e) =>
            {
                configuration = text.Text;
                MapApplication.Current.HideWindow(window);
            };
            MapApplication.Current.ShowWindow(GetType().Name, window, true);
        }

        public void LoadConfiguration(string configData)
        {
            configuration = configData;
        }

        public string SaveConfiguration()
        {
            return configuration;
        }
    }
}
