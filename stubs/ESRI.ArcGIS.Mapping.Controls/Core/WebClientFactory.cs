// Stand-in for the mapping framework's factory of the web clients its requests use. Silverlight chose the HTTP stack
// here; built as WPF, .NET's own stack is the only one, so there is nothing to set up.
namespace ESRI.ArcGIS.Mapping.Core
{
    public static class WebClientFactory
    {
        public static void Initialize()
        {
        }
    
        public static System.Net.WebClient CreateWebClient()
        {
            return new System.Net.WebClient();
        }
}
}
