/*
 * Sign-in page for ArcGIS Online that fills the shared WizardApplication view model. The
 * constructor sets the environment's connection and proxy from the configuration store, listens
 * for Initialized to copy the first geocode helper URL into the view model, prefills the user name
 * from the "esri_auth" cookie, and calls LoadConfig last. The sign-in button, or Enter in the
 * password box, sends the credentials. The callback records the error or the signed-in state, then
 * either finishes the wizard in sandbox mode or moves to the locator step.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    using Miroren;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class AGOLSignInStep : Page {

        public AGOLSignInStep() {
            this.InitializeComponent();
            // The message and user name boxes are bound to the view model's SignInError and UserName.
            this.DataContext = WizardApplication.Instance.ViewModel;
            // The handler is attached before LoadConfig runs at the end of the constructor, so it
            // is already in place if loading raises Initialized.
            Miroren.Five20Environment.ArcGISOnline.Initialized += delegate(object o, System.EventArgs e) {
                // With no portal info the geocoder URL in the view model is left as it was.
                if (Miroren.Five20Environment.ArcGISOnline.PortalInfo != null) {
                    WizardApplication.Instance.ViewModel.WorldGeocoderUrl = Miroren.Five20Environment.ArcGISOnline.PortalInfo.helperServices.geocode[0].url;
                }
            };
            Miroren.Five20Environment.ArcGISOnlineConnetion = WizardApplication.Instance.ConfigurationStore.ArcGISConnection;
            Miroren.Five20Environment.ProxyUrl = WizardApplication.Instance.ConfigurationStore.ArcGISProxy;
            // When the cookie is absent no user name is prefilled.
            string raw = WebUtil.GetCookie("esri_auth");
            if (raw != null) {
                raw = HttpUtility.UrlDecode(raw);
                // The decoded cookie text is turned into UTF-8 bytes and read as a CachedSignIn;
                // only its Email is used.
                CachedSignIn signIn = WebUtil.ReadObject<CachedSignIn>(new MemoryStream(Encoding.UTF8.GetBytes(raw)));
                WizardApplication.Instance.ViewModel.UserName = signIn.Email;
            }
            Miroren.Five20Environment.LoadConfig(null);
        }

        #region page navigation
        /// <summary>
        /// Arriving at the page runs no code; all setup happens in the constructor.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
        }
        #endregion


        void CancelButton_Click(object sender, RoutedEventArgs e) {
            var wizardApp = Application.Current as IWizardApplication;
            if (wizardApp != null) {
                wizardApp.CancelWizard();
            }
        }

        void SignInButton_Click_1(object sender, RoutedEventArgs e) {
            Miroren.Five20Environment.ArcGISOnline.User.SignIn(UsernameTextBox.Text, PasswordBox.Password, (o, e1) =>
            {
                if (e1.Error == null) {
                    WizardApplication.Instance.ViewModel.SignInError = null;
                    WizardApplication.Instance.ViewModel.IsSignedIn = true;
                    IWizardApplication wizardApp = System.Windows.Application.Current as IWizardApplication;
                    if (wizardApp != null) {
                        // In sandbox mode a successful sign-in ends the wizard without visiting
                        // the locator step.
                        if (wizardApp.IsSandbox)
                            wizardApp.FinishWizard();
                        else
                            wizardApp.NavigateToUrl(new System.Uri("/LocatorWizardStep", System.UriKind.Relative));
                    }
                }
                else
                {
                    // A failure keeps the user on this page with the error message shown and
                    // IsSignedIn reset to false.
                    WizardApplication.Instance.ViewModel.SignInError = e1.Error.Message;
                    WizardApplication.Instance.ViewModel.IsSignedIn = false;
                }
            });
        }

        void PasswordBox_KeyDown_1(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                // Pressing Enter reuses the click handler with a null sender, which the handler
                // never reads.
                SignInButton_Click_1(null, new RoutedEventArgs());
            }
        }
    }
}
