// Stand-in for the mapping framework: the symbol sets a symbol provider found.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;

    public class GetSymbolCategoriesCompletedEventArgs : EventArgs
    {
        public IEnumerable<SymbolResourceDictionaryEntry> SymbolResourceDictionaries { get; set; }
    }
}
