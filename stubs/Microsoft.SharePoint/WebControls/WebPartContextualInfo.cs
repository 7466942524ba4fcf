// Stand-in for SharePoint's description of a web part's contextual ribbon: its groups, tabs and page component.
namespace Microsoft.SharePoint.WebControls
{
    using System.Collections.Generic;

    public class WebPartContextualInfo
    {
        private readonly List<WebPartRibbonContextualGroup> contextualGroups = new List<WebPartRibbonContextualGroup>();
        private readonly List<WebPartRibbonTab> tabs = new List<WebPartRibbonTab>();

        public List<WebPartRibbonContextualGroup> ContextualGroups
        {
            get { return contextualGroups; }
        }

        public List<WebPartRibbonTab> Tabs
        {
            get { return tabs; }
        }

        public string PageComponentId { get; set; }
    }
}
