/*
 * Contract: navigate to a URI and report whether navigation is allowed.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    using System;

    public interface INavigationContainer {
        void NavigateToUrl(Uri uri);
        bool CanNavigate { get; }
    }
}
