// Stand-in for SharePoint's page ribbon: the master page places one; web parts and field controls find it for
// their page, make their tabs and contextual groups available and register their ribbon XML, which it keeps.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Xml;
    using Microsoft.Web.CommandUI;

    public class SPRibbon : Ribbon
    {
        private readonly List<string> availableTabs = new List<string>();
        private readonly List<string> visibleContextualGroups = new List<string>();
        private readonly List<KeyValuePair<string, XmlNode>> dataExtensions = new List<KeyValuePair<string, XmlNode>>();

        public string ActiveTabId { get; set; }

        public string InitialTabId { get; private set; }

        public IList<string> AvailableTabs
        {
            get { return availableTabs; }
        }

        public IList<string> VisibleContextualGroups
        {
            get { return visibleContextualGroups; }
        }

        /// <summary>
        /// The registered ribbon XML, each with the location it extends.
        /// </summary>
        public IList<KeyValuePair<string, XmlNode>> DataExtensions
        {
            get { return dataExtensions; }
        }

        public static SPRibbon GetCurrent(Page page)
        {
            return page == null ? null : page.Items[typeof(SPRibbon)] as SPRibbon;
        }

        public static string GetWebPartPageComponentId(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            return "WebPart" + webPart.ClientID;
        }

        public void MakeTabAvailable(string tabId)
        {
            if (!availableTabs.Contains(tabId))
            {
                availableTabs.Add(tabId);
            }
        }

        public void MakeContextualGroupInitiallyVisible(string contextualGroupId, string validationContext)
        {
            if (!visibleContextualGroups.Contains(contextualGroupId))
            {
                visibleContextualGroups.Add(contextualGroupId);
            }
        }

        public void SetInitialTabId(string tabId, string validationContext)
        {
            InitialTabId = tabId;
        }

        public void RegisterDataExtension(XmlNode xmlNode, string location)
        {
            dataExtensions.Add(new KeyValuePair<string, XmlNode>(location, xmlNode.CloneNode(true)));
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(SPRibbon)] = this;
        }
    }
}
