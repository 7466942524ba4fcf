// Stand-in for the mapping framework: gives the application layout; on the server, the default embedded in the framework.
namespace ESRI.ArcGIS.Mapping.Core
{
    public class LayoutFileProvider
    {
        public virtual string GetDefaultLayoutFile()
        {
            return EmbeddedFile.Read("DefaultLayout.xaml");
        }
    
        /// <summary>
        /// The URL of the layout file the view loads (the default layout when none is given).
        /// </summary>
        public string FileUrl { get; set; }
}
}
