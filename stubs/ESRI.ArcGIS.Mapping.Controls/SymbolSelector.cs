// Stand-in for the mapping framework's symbol picker: it asks its provider for the symbol sets and holds the geometry
// type and the current symbol; showing the choices and the user's pick (SymbolSelected) are the framework's part, not rebuilt.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Controls;
    using ESRI.ArcGIS.Client.Symbols;
    using ESRI.ArcGIS.Mapping.Core;

    public class SymbolSelector : Control
    {
        private SymbolConfigProvider symbolConfigProvider;

        public SymbolConfigProvider SymbolConfigProvider
        {
            get { return symbolConfigProvider; }
            set
            {
                symbolConfigProvider = value;
                // The choices are listed once the caller has subscribed to the provider's answer.
                if (symbolConfigProvider != null)
                    Dispatcher.BeginInvoke(new Action(symbolConfigProvider.GetSymbolCategoriesAsync));
            }
        }

        public GeometryType GeometryType { get; set; }

        public Symbol Symbol { get; set; }

        public event EventHandler<SymbolSelectedEventArgs> SymbolSelected;
    }
}
