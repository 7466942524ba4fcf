// Stand-in for SharePoint's contextual ribbon group of a web part.
namespace Microsoft.SharePoint.WebControls
{
    public class WebPartRibbonContextualGroup
    {
        public string Id { get; set; }

        public string Command { get; set; }

        public string VisibilityContext { get; set; }
    }
}
