// Stand-in for SharePoint's ribbon tab of a web part.
namespace Microsoft.SharePoint.WebControls
{
    public class WebPartRibbonTab
    {
        public string Id { get; set; }

        public string VisibilityContext { get; set; }
    }
}
