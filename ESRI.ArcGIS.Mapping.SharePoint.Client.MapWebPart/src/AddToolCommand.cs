/*
 * Opens a floating dialog where the user defines a new ribbon tool, and when the user confirms,
 * writes the updated ribbon settings into hidden HTML fields on the hosting page. Each Execute
 * builds a fresh RibbonControl through the overridable CreateRibbonControl and hands it, with the
 * shared configuration, to an AddToolControl. A static flag shared by every instance makes
 * CanExecute false while a dialog is open. The window-closed callback clears that flag, and both
 * changes raise CanExecuteChanged. The OK handler hides the window and then calls OnToolAdded,
 * which by default serializes AllowedControls as JSON and the RibbonConfiguration as ribbon XML.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Mapping.Core;
using System.Windows.Browser;
using System.Windows;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
	public class AddToolCommand : System.Windows.Input.ICommand
	{
		/// <summary>
		/// Ribbon model that the dialog edits; saveConfiguration turns it into ribbon XML for the
		/// hidden field named by RibbonXmlHiddenFieldClientId.
		/// </summary>
		private RibbonConfiguration RibbonConfiguration;
		private string RibbonXmlHiddenFieldClientId;
		private string RibbonConfigurationHiddenFieldClientId;
		/// <summary>
		/// List of ribbon controls that saveConfiguration serializes as JSON into the field named
		/// by RibbonConfigurationHiddenFieldClientId.
		/// </summary>
		private List<RibbonControl> AllowedControls;
		private string RootSiteUrl;
		private string SiteUrl;
		private string WebAppUrl;
		private string Sharepointserverversion;
		private ExtensionsDataManager ExtensionsDataManager;
				
		protected RibbonControl RibbonControl { get; set; }
		protected string WindowTitle { get; set; }
		internal bool DisallowCommandChange { get; set; }
		protected string OkButtonText { get; set; }
		/// <summary>
		/// When set, each Execute creates a new instance with Activator.CreateInstance and gives it
		/// to the dialog. That call needs a public parameterless constructor, and the "as" cast
		/// yields null if the type is not an ICommand.
		/// </summary>
		internal Type CommandType { get; set; }

		public AddToolCommand(
			string webAppUrl,
			string rootSiteUrl,
			string siteUrl,
			List<RibbonControl> allowedControls,
			RibbonConfiguration ribbonConfiguration,
			string ribbonXmlHiddenFieldClientId,
			string ribbonConfigurationHiddenFieldClientId,
			ExtensionsDataManager extensionsDataManager,
			string sharepointserverversion)
		{
			this.WebAppUrl = webAppUrl;
			this.RootSiteUrl = rootSiteUrl;
			this.SiteUrl = siteUrl;
			this.RibbonConfiguration = ribbonConfiguration;
			this.RibbonXmlHiddenFieldClientId = ribbonXmlHiddenFieldClientId;
			this.RibbonConfigurationHiddenFieldClientId = ribbonConfigurationHiddenFieldClientId;
			this.AllowedControls = allowedControls;
			this.WindowTitle = Strings.AddTool;
			this.ExtensionsDataManager = extensionsDataManager;
			this.Sharepointserverversion = sharepointserverversion;
		}

		/// <summary>
		/// Subclasses can override this to start the dialog from a different control. By default it
		/// gets a new GUID id and an empty title and description.
		/// </summary>
		protected virtual RibbonControl CreateRibbonControl()
		{
			// Only the icon path depends on the server version: "2013" gives
			// "/_layouts/15/ESRI.ArcGIS.Mapping.SharePoint/images/Icon_Tools.png", and any other
			// value, null included, drops the "15/" segment.
			RibbonControl ribbonControl =
				new RibbonControl(Guid.NewGuid().ToString())
				{
					IsCustomControl = true,
					Title = "",
					DisplayIcon = string.Format("/_layouts/{0}ESRI.ArcGIS.Mapping.SharePoint/images/Icon_Tools.png", (this.Sharepointserverversion == "2013") ? "15/" : ""),
					Description = ""
				};
			return ribbonControl;
		}

        #region ICommand
        /// <summary>
        /// Because the field is static, opening the dialog from any AddToolCommand instance
        /// disables every instance until OnWindowClosed runs.
        /// </summary>
        static bool addToolDialogOpen = false;
        public bool CanExecute(object parameter)
        {
            return !addToolDialogOpen;
        }
        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            // A new control, with a new GUID, is made on every Execute, so an earlier cancelled
            // attempt leaves nothing behind in the next dialog.
            RibbonControl = CreateRibbonControl();

            AddToolControl addToolControl = new AddToolControl
            {
                RibbonConfiguration = this.RibbonConfiguration,
                RibbonControl = this.RibbonControl,
                DisallowCommandChange = this.DisallowCommandChange,
                AllowedControls = this.AllowedControls,
                RootSiteUrl = this.RootSiteUrl,
                SiteUrl = this.SiteUrl,
                ExtensionDataManager = this.ExtensionsDataManager,
                OkButtonText = this.OkButtonText,
                WebAppUrl = this.WebAppUrl,
                CommandInstance = (this.CommandType != null) ? Activator.CreateInstance(this.CommandType) as System.Windows.Input.ICommand : null,
				Sharepointserverversion = this.Sharepointserverversion,
            };
            // The window is hidden before OnToolAdded runs, so an override of OnToolAdded runs
            // with the dialog already off screen.
            addToolControl.OkClicked += (o, e) =>
            {
                ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.HideWindow(addToolControl);
                this.OnToolAdded();
            };
            addToolControl.CancelClicked += (o, e) =>
            {
                ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.HideWindow(addToolControl);
            };
            // OnWindowClosed is passed as the close callback, and that callback is the only place
            // where addToolDialogOpen is reset to false.
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(
                this.WindowTitle, addToolControl, true, null, this.OnWindowClosed, ESRI.ArcGIS.Client.Extensibility.WindowType.Floating);
            // The flag is set only after ShowWindow returns, and the event that follows lets bound
            // buttons query CanExecute again and disable themselves.
            addToolDialogOpen = true;
            this.OnCanExecuteChanged();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            addToolDialogOpen = false;
            this.OnCanExecuteChanged();
        }

		protected virtual void OnToolAdded()
		{
			saveConfiguration();
		}

		protected virtual void OnCanExecuteChanged()
		{
			// Copying the delegate to a local first means a handler removed after the null check
			// cannot cause a null invocation.
			EventHandler canExecuteChanged = this.CanExecuteChanged;
			if (canExecuteChanged != null)
			{
				canExecuteChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Each of the two fields is written only when its client id is non-empty, the element
		/// exists on the page and its source object is non-null; otherwise it is skipped without
		/// error.
		/// </summary>
		private void saveConfiguration()
		{
			HtmlElement element = null;

			// save ribbon configuration
			if (!string.IsNullOrEmpty(RibbonConfigurationHiddenFieldClientId))
			{
				element = HtmlPage.Document.GetElementById(RibbonConfigurationHiddenFieldClientId);
				if (element != null && AllowedControls != null)
				{
					string jsonRibbonConfig = JsonSerializer.Serialize<List<RibbonControl>>(AllowedControls);
					element.SetAttribute("value", jsonRibbonConfig);
				}
			}

			// save ribbon xml
			if (!string.IsNullOrEmpty(RibbonXmlHiddenFieldClientId))
			{
				element = HtmlPage.Document.GetElementById(
					RibbonXmlHiddenFieldClientId);

				if (element != null && RibbonConfiguration != null)
				{
					string ribbonXml = RibbonConfiguration.ToRibbonXml(false);
					element.SetAttribute("value", ribbonXml);
				}
			}
		}
        #endregion
    }
}
