/*
 * The node templates of the ribbon tree, as named in ManageRibbon.xaml: the root, tab, group and
 * control templates are resources of the layout root, looked up by their keys.
 */
using System.Windows;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class ManageRibbon
    {
        private DataTemplate RootRibbonConfigurationNodeDataTemplate
        {
            get { return (DataTemplate)this.LayoutRoot.Resources["RootRibbonConfigurationNodeDataTemplate"]; }
        }

        private DataTemplate RibbonTabNodeDataTemplate
        {
            get { return (DataTemplate)this.LayoutRoot.Resources["RibbonTabNodeDataTemplate"]; }
        }

        private DataTemplate RibbonTabGroupNodeDataTemplate
        {
            get { return (DataTemplate)this.LayoutRoot.Resources["RibbonTabGroupNodeDataTemplate"]; }
        }

        private DataTemplate RibbonControlNodeDataTemplate
        {
            get { return (DataTemplate)this.LayoutRoot.Resources["RibbonControlNodeDataTemplate"]; }
        }
    }
}
