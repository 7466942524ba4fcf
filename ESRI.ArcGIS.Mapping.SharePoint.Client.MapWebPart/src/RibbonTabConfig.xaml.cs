using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    /// <summary>
    /// Configuration control for ribbon tabs.
    /// </summary>
    public partial class RibbonTabConfig : UserControl
    {
        /// <summary>
        /// Event raised when ok button was clicked.
        /// </summary>
        public event EventHandler OkClicked;

        /// <summary>
        /// Event raised when cancel button was clicked.
        /// </summary>
        public event EventHandler CancelClicked;

        /// <summary>
        /// Gets or sets ribbon tab to be configured.
        /// </summary>
        public RibbonTab RibbonTab
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonTabConfig"/> class.
        /// </summary>
        public RibbonTabConfig()
        {
            InitializeComponent();
        }

        private void RibbonTabConfig_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = RibbonTab;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (HttpUtility.HtmlEncode(this.txtTitle.Text) != this.txtTitle.Text)
            {
                MessageBoxDialog.Show(Strings.MsgTitleInvalidCharacters, Strings.MsgInvalidRibbonTabTitle, MessageBoxButton.OK, (a, b) =>
                    {
                        this.txtTitle.Focus();
                    }, true);
                return;
            }
            if (RibbonTab != null)
            {
                RibbonTab.Title = txtTitle.Text;
                RibbonTab.Description = txtDescription.Text;
            }
                        
            if (OkClicked != null)
            {
                OkClicked(this, EventArgs.Empty);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClicked != null)
            {
                CancelClicked(this, EventArgs.Empty);
            }
        }
    }
}
