/*
 * Opens a floating window for managing the map ribbon. The window's ManageRibbon control receives
 * the ribbon configuration, the allowed controls, both hidden-field client ids, the site URLs, the
 * extensions data manager, the web part component id and the server version. That control is
 * created only on the first Execute, and the same instance is shown again on later calls. Its
 * Close button hides the window, and CanExecute always returns true.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Mapping.Core;
using System.Windows;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
	public class ManageRibbonCommand : System.Windows.Input.ICommand
	{
		/// <summary>
		/// The control is cached once created, and values passed to the constructor are read only
		/// at that moment, so later calls keep using the same control and its state.
		/// </summary>
		private ManageRibbon manageRibbon;
		private RibbonConfiguration RibbonConfiguration;
		private List<RibbonControl> AllowedControls;
		private string RibbonConfigurationHiddenFieldClientId;
		private string RibbonXmlHiddenFieldClientId;
		private string RootSiteUrl;
		private string WebPartComponentId;
		private string SiteUrl { get; set; }
		private string WebAppUrl { get; set; }
		private string Sharepointserverversion { get; set; }
		private ExtensionsDataManager ExtensionsDataManager { get; set; }

		public ManageRibbonCommand(
			RibbonConfiguration ribbonConfiguration,
			List<RibbonControl> allowedControls,
			string ribbonConfigurationHiddenFieldClientId,
			string ribbonXmlHiddenFieldClientId,
			string webAppUrl,
			string rootSiteUrl,
			string siteUrl,
			ExtensionsDataManager extensionsDataManager,
			string webPartComponentId,
			string sharepointserverversion)
		{
			this.RibbonConfiguration = ribbonConfiguration;
			this.AllowedControls = allowedControls;
			this.RibbonConfigurationHiddenFieldClientId = ribbonConfigurationHiddenFieldClientId;
			this.RibbonXmlHiddenFieldClientId = ribbonXmlHiddenFieldClientId;
			this.WebAppUrl = webAppUrl;
			this.RootSiteUrl = rootSiteUrl;
			this.SiteUrl = siteUrl;
			this.ExtensionsDataManager = extensionsDataManager;
			this.WebPartComponentId = webPartComponentId;
			this.Sharepointserverversion = sharepointserverversion;
		}

        #region ICommand
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Lazy creation means that the hidden-field ids and URLs used are those stored by this
            // command's constructor, passed in the order ManageRibbon expects.
            if (manageRibbon == null)
            {
                manageRibbon = new ManageRibbon(RibbonConfiguration, AllowedControls,
                    RibbonConfigurationHiddenFieldClientId, RibbonXmlHiddenFieldClientId,
                    WebAppUrl, RootSiteUrl, SiteUrl, ExtensionsDataManager, WebPartComponentId, Sharepointserverversion);
                // The handler is attached only once, with the control, so reopening the window
                // does not stack Close handlers.
                manageRibbon.CloseClicked +=
                    (o, e) =>
                    {
                        ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.HideWindow(manageRibbon);
                    };
            }
            // The window title comes from the localized ManageRibbon resource string.
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(Resources.Strings.ManageRibbon, manageRibbon, false, null, null, ESRI.ArcGIS.Client.Extensibility.WindowType.Floating);
        }

        protected virtual void OnCanExecuteChanged()
        {
            EventHandler canExecuteChanged = this.CanExecuteChanged;
            if (canExecuteChanged != null)
            {
                canExecuteChanged(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
