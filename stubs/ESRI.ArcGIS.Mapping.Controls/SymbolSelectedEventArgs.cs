// Stand-in for the mapping framework: the symbol a user picked in the symbol selector.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using ESRI.ArcGIS.Client.Symbols;

    public class SymbolSelectedEventArgs : EventArgs
    {
        public Symbol Symbol { get; set; }
    }
}
