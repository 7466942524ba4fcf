// Stand-in for the mapping framework: keeps the resolver the application registers for making relative image addresses
// loadable (loading images is the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Mapping.Core
{
    public static class ImageUrlResolver
    {
        private static IUrlResolver resolver;

        public static void RegisterImageUrlResolver(IUrlResolver urlResolver)
        {
            resolver = urlResolver;
        }
    }
}
