// Stand-in for the navigation calls a Silverlight Page receives and a WPF Page lacks: OnNavigatedTo is called when a
// frame of the application has navigated to this page (WPF raises that for every navigator through Application.Navigated).
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class NavigationPage : System.Windows.Controls.Page
    {
        public NavigationPage()
        {
            Application app = Application.Current;
            if (app == null)
                return;
            app.Navigated += (sender, e) =>
            {
                if (ReferenceEquals(e.Content, this))
                    OnNavigatedTo(e);
            };
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }
}
