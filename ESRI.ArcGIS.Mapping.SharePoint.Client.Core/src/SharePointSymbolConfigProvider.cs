/*
 * Symbol provider for the SharePoint client apps: the symbol sets are the XAML resource dictionaries
 * of the root site's "Esri Maps Symbols" library (read through the client object model), and the
 * default symbol for a geometry type is the first symbol of the first set for that type.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using ESRI.ArcGIS.Client.Symbols;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Resources;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Both symbol requests begin with a fresh read of the symbols library; nothing is cached
    /// between calls, so each call queries the server again.
    /// </summary>
    public class SharePointSymbolConfigProvider : SymbolConfigProvider
    {
        /// <summary>
        /// Site that holds the symbols library; every library read opens a new ClientContext on it.
        /// </summary>
        private readonly string rootSiteUrl;
        /// <summary>
        /// Handed to SymbolResourceDictionaryFactory with each library item when the entries are
        /// built.
        /// </summary>
        private readonly string webApplicationUrl;
        /// <summary>
        /// Query and download callbacks are marshalled through this dispatcher, so the caller's
        /// callbacks, the XAML parsing and the events all run on its thread.
        /// </summary>
        private readonly Dispatcher dispatcher;

        public SharePointSymbolConfigProvider(string rootSiteUrl, string siteUrl, string webApplicationUrl, string sharePointServerVersion, Dispatcher dispatcher)
        {
            this.rootSiteUrl = rootSiteUrl;
            this.webApplicationUrl = webApplicationUrl;
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Raised on the dispatcher's thread with the first symbol of the first matching set.
        /// </summary>
        public event EventHandler<GetDefaultSymbolCompletedEventArgs> GetDefaultSymbolCompleted;

        /// <summary>
        /// Raised when the library read fails, when no set matches the geometry type, or when the
        /// download or parse yields no symbol.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> GetDefaultSymbolFailed;

        /// <summary>
        /// A failed library read is not reported as an error: the categories complete with an empty
        /// list.
        /// </summary>
        public override void GetSymbolCategoriesAsync()
        {
            getSymbolResourceDictionaryEntriesAsync(
                entries => OnGetSymbolCategoriesCompleted(new GetSymbolCategoriesCompletedEventArgs { SymbolResourceDictionaries = entries }),
                ex => OnGetSymbolCategoriesCompleted(new GetSymbolCategoriesCompletedEventArgs { SymbolResourceDictionaries = new List<SymbolResourceDictionaryEntry>() }));
        }

        /// <summary>
        /// Finds the first symbol set for the geometry type and raises GetDefaultSymbolCompleted
        /// with its first symbol, or GetDefaultSymbolFailed.
        /// </summary>
        public void GetDefaultSymbol(GeometryType geometryType)
        {
            getSymbolResourceDictionaryEntriesAsync(entries =>
            {
                // The first matching entry in query order wins. Entries without a Path are skipped
                // because there is nothing to download for them.
                SymbolResourceDictionaryEntry entry = entries.FirstOrDefault(e => e.GeometryType == geometryType && !string.IsNullOrEmpty(e.Path));
                if (entry == null)
                {
                    onGetDefaultSymbolFailed(new Exception(string.Format(Strings.ExceptionNoResourceDictionaryFoundForGeometryType, geometryType)));
                    return;
                }

                // A new WebClient is created for each call. Its completion is moved onto the
                // dispatcher before XamlReader parses the text.
                var webClient = new WebClient();
                webClient.DownloadStringCompleted += (s, e) => dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        // A download error is rethrown, so the single catch below turns every
                        // failure into GetDefaultSymbolFailed, with the geometry type and the
                        // cause in its message.
                        if (e.Error != null)
                            throw e.Error;
                        var dictionary = XamlReader.Load(e.Result) as ResourceDictionary;
                        // Non-symbol resources are skipped. A dictionary with no Symbol, or text
                        // that is not a ResourceDictionary, ends in the same failure.
                        Symbol symbol = dictionary == null ? null : dictionary.Values.OfType<Symbol>().FirstOrDefault();
                        if (symbol == null)
                            throw new Exception(string.Format(Strings.ExceptionNoResourceDictionaryFoundForGeometryType, geometryType));
                        if (GetDefaultSymbolCompleted != null)
                            GetDefaultSymbolCompleted(this, new GetDefaultSymbolCompletedEventArgs { DefaultSymbol = new SymbolDescription { Symbol = symbol } });
                    }
                    catch (Exception ex)
                    {
                        onGetDefaultSymbolFailed(new Exception(string.Format(Strings.ExceptionNoDefaultSymbolForGeometryType, geometryType, ex.Message), ex));
                    }
                });
                // Entry paths must be absolute URLs; UriKind.Absolute rejects a relative path by
                // throwing.
                webClient.DownloadStringAsync(new Uri(entry.Path, UriKind.Absolute));
            }, ex => onGetDefaultSymbolFailed(new Exception(string.Format(Strings.ExceptionNoDefaultSymbolForGeometryType, geometryType, ex.Message), ex)));
        }

        /// <summary>
        /// The failure is only reported when a handler is subscribed; with none, nothing is raised.
        /// </summary>
        private void onGetDefaultSymbolFailed(Exception ex)
        {
            if (GetDefaultSymbolFailed != null)
                GetDefaultSymbolFailed(this, new ExceptionEventArgs(ex, null));
        }

        /// <summary>
        /// Reads the symbols library's items and calls back on the dispatcher with their entries.
        /// </summary>
        private void getSymbolResourceDictionaryEntriesAsync(Action<List<SymbolResourceDictionaryEntry>> onCompleted, Action<Exception> onFailed)
        {
            // Reads every item of the library. BuildCamlQuery with all arguments null gives
            // "<View></View>": no view fields, no filter and no row limit.
            var clientContext = new ClientContext(rootSiteUrl);
            List symbolsList = clientContext.Web.Lists.GetByTitle(ListConstants.SymbolSharedDocumentLibrary);
            ListItemCollection items = symbolsList.GetItems(SharepointUtils.BuildCamlQuery(null, null, null, null));
            clientContext.Load(items);
            // Items that the factory turns into null are dropped. Success and failure both reach
            // the caller through the dispatcher.
            clientContext.ExecuteQueryAsync(
                (o, e) => dispatcher.BeginInvoke(() => onCompleted(items
                    .Select(item => SymbolResourceDictionaryFactory.GetSymbolResourceDictionaryEntry(item, webApplicationUrl))
                    .Where(entry => entry != null).ToList())),
                (o, e) => dispatcher.BeginInvoke(() => onFailed(e.Exception)));
        }
    }
}
