// Stand-in for the mapping framework's "export selection" command: saves the attributes of the selected features of the
// selected graphics layer as a CSV file (one column per attribute name, in the order met), where the user chooses
// (the save dialog is the host's).
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ESRI.ArcGIS.Client;

    public class ExportSelectionCommand : SelectedLayerCommand
    {
        public override bool CanExecute(object parameter)
        {
            return SelectedGraphicsLayer != null && SelectedGraphicsLayer.SelectionCount > 0;
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            List<Graphic> graphics = SelectedGraphicsLayer.SelectedGraphics.ToList();
            List<string> names = graphics.SelectMany(g => g.Attributes.Keys).Distinct().ToList();
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv", DefaultExt = ".csv" };
            if (dialog.ShowDialog() != true)
                return;
            using (var writer = new StreamWriter(dialog.OpenFile()))
            {
                writer.WriteLine(string.Join(",", names.Select(csvValue)));
                foreach (Graphic graphic in graphics)
                {
                    object value;
                    writer.WriteLine(string.Join(",", names.Select(n => csvValue(graphic.Attributes.TryGetValue(n, out value) ? value : null))));
                }
            }
        }

        private static string csvValue(object value)
        {
            string text = System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
