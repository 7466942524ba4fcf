using System;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using System.Windows.Browser;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class RibbonGroupConfig : UserControl
	{
        /// <summary>
        /// The <see cref="RibbonGroup"/> object that represents the group being configured.
        /// </summary>
        public RibbonGroup RibbonGroup { get; set; }

        public RibbonGroupConfig()
		{
			// Required to initialize variables
			InitializeComponent();
		}
        private void RibbonGroupConfig_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = RibbonGroup;
        }

        /// <summary>
        /// Handles the Click event for the btnOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string encode = HttpUtility.HtmlEncode(txtTitle.Text);
            if (encode != txtTitle.Text)
            {
                MessageBoxDialog.Show(Strings.MsgTitleGroupInvalidCharacters, Strings.MsgInvalidRibbonGroupTitle, MessageBoxButton.OK,
                                    (a, b) => { txtTitle.Focus(); });
                return;
            }

            if (RibbonGroup != null)
            {
                RibbonGroup.Title = txtTitle.Text;
                RibbonGroup.Description = txtDescription.Text;
            }

            if (OkClicked != null)
                OkClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the Ok button is clicked.
        /// </summary>
        public event EventHandler OkClicked;
        /// <summary>
        /// Occurs when the Cancel button is clicked.
        /// </summary>
        public event EventHandler CancelClicked;

        /// <summary>
        /// Handles the Click event for the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClicked != null)
                CancelClicked(this, EventArgs.Empty);
        }
	}
}
