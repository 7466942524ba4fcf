// Stand-in for the mapping framework: lists the symbol set files embedded in the framework (each under Embedded.<Path with dots>).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;

    public class SymbolConfigProvider
    {
        public virtual IEnumerable<SymbolResourceDictionaryEntry> GetSymbolResourceDictionaryEntries()
        {
            return JsonSerializer.Deserialize<List<SymbolResourceDictionaryEntry>>(EmbeddedFile.Read("SymbolResourceDictionaries.json"));
        }

        /// <summary>
        /// Raised with the symbol sets once GetSymbolCategoriesAsync has listed them.
        /// </summary>
        public event System.EventHandler<GetSymbolCategoriesCompletedEventArgs> GetSymbolCategoriesCompleted;

        public virtual void GetSymbolCategoriesAsync()
        {
            OnGetSymbolCategoriesCompleted(new GetSymbolCategoriesCompletedEventArgs { SymbolResourceDictionaries = GetSymbolResourceDictionaryEntries() });
        }

        protected void OnGetSymbolCategoriesCompleted(GetSymbolCategoriesCompletedEventArgs e)
        {
            var handler = GetSymbolCategoriesCompleted;
            if (handler != null)
                handler(this, e);
        }
    }
}
