/*
 * The data context of the map web part's page: which side panels (browse, search, contents,
 * attribute table, editing) the layout shows, as allowed by the ribbon configuration.
 */
using System.Windows;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public class SharePointApplication
    {
        public Visibility BrowseTabVisiblity { get; set; }

        public Visibility SearchTabVisiblity { get; set; }

        public Visibility ContentsTabVisiblity { get; set; }

        public Visibility AttributeTableVisibilty { get; set; }

        public Visibility EditTabVisibility { get; set; }
    }
}
