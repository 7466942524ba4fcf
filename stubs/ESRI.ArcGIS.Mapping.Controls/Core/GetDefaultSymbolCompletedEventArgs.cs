// Stand-in for the mapping framework: the default symbol a symbol provider found for a geometry type.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;

    public class GetDefaultSymbolCompletedEventArgs : EventArgs
    {
        public SymbolDescription DefaultSymbol { get; set; }
    }
}
