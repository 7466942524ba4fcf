/*
 * Contract pages use to change steps, finish or cancel, and check sandbox mode.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    public interface IWizardApplication {
        void NavigateToUrl(System.Uri uri);
        void FinishWizard();
        void CancelWizard();
        bool IsSandbox { get; }        
    }
}
