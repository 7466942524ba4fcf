/*
 * Process-wide singleton made by the static field initializer. The protected constructor creates
 * the single ViewModel that every page reads and writes through Instance. The other settings are
 * plain properties with no checks, so they stay null or false until assigned.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;

    public class WizardApplication {
        static WizardApplication wizardApplication = new WizardApplication();
        protected WizardApplication() {
            ViewModel = new ViewModel();
        }

        public static WizardApplication Instance {
            get { return wizardApplication; }
        }

        #region Properties
       public string ConfigurationStoreFileUrl { get; set; }
       public string RootSiteUrl { get; set; }        
       public string SiteUrl { get; set; }     
       public Panel RootVisual { get; set; }
       public ESRI.ArcGIS.Mapping.Core.ConfigurationStore ConfigurationStore { get; set; }
       /// <summary>
       /// The private setter means only this class can replace the view model, so every page keeps
       /// sharing the one made in the constructor.
       /// </summary>
       public ViewModel ViewModel { get; private set; }       
       public bool IsSandbox { get; set; }
       #endregion
    }
}
