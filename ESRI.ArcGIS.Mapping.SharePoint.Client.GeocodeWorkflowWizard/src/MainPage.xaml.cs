/*
 * Hosts the wizard's navigation frame and step links, highlights the link for the page shown and
 * disables the step links while any binding validation error is open. Other code can drive the
 * frame through NavigateToUrl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using ESRI.ArcGIS.Mapping.Controls;
using Miroren;
using Microsoft.SharePoint.Client;
using System.Security;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
  public partial class MainPage : UserControl, INavigationContainer
  {
    int _CurrentErrorsCount;
    public MainPage()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Compares each link's NavigateUri with the navigated URI as strings, so only an exact textual
    /// match gets the ActiveLink state; links without a URI are skipped.
    /// </summary>
    private void ContentFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
      foreach (UIElement child in LinksStackPanel.Children)
      {
        HyperlinkButton hb = child as HyperlinkButton;
        if (hb != null && hb.NavigateUri != null)
        {
          if (hb.NavigateUri.ToString().Equals(e.Uri.ToString()))
          {
            VisualStateManager.GoToState(hb, "ActiveLink", true);

          }
          else
          {
            VisualStateManager.GoToState(hb, "InactiveLink", true);
          }
        }

      }
    }

    /// <summary>
    /// Marks the failure handled so it is not raised further, then logs it and shows its message
    /// when an exception is attached.
    /// </summary>
    private void ContentFrame_NavigationFailed(object sender,
        System.Windows.Navigation.NavigationFailedEventArgs e)
    {
      e.Handled = true;
      if (e.Exception != null)
      {
        Logger.Instance.LogError(e.Exception);
        MessageBoxDialog.Show(e.Exception.Message, null, true);
      }
    }

    public void NavigateToUrl(Uri uri)
    {
      if (ContentFrame != null)
      {
        // The steps name their pages without the extension ("/LocatorWizardStep"); the frame
        // loads them from their .xaml files.
        ContentFrame.Navigate(new Uri(uri.OriginalString + ".xaml", UriKind.Relative));
      }
    }

    public bool CanNavigate
    {
      get { return _CurrentErrorsCount == 0; }
    }
    /// <summary>
    /// Counts open validation errors under LayoutRoot: each Added increments and each Removed
    /// decrements, so two errors followed by one fix still leave the links disabled.
    /// </summary>
    private void LayoutRoot_BindingValidationError(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
    {
      if (e.Action == ValidationErrorEventAction.Added)
      {
        _CurrentErrorsCount++;
      }
      else if (e.Action == ValidationErrorEventAction.Removed)
      {
        _CurrentErrorsCount--;
      }
      EnableDisableNavigationLinks(CanNavigate);
     
    }

    /// <summary>
    /// The sign-in link is not listed here, so it stays enabled while errors are open.
    /// </summary>
    void EnableDisableNavigationLinks(bool enable)
    {
        LocatorWizardStepLink.IsEnabled = enable;
        AddressMappingStepLink.IsEnabled = enable;
        WorkflowOptionsStep.IsEnabled = enable;
    }
  }
}
