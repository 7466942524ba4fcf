// Stand-in for the navigation calls a Silverlight Page receives and a WPF Page lacks: OnNavigatedTo is called when a
// frame of the application has navigated to this page, OnNavigatedFrom when that frame has then navigated to other
// content (WPF raises both for every navigator through Application.Navigated).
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
            object shownBy = null;
            app.Navigated += (sender, e) =>
            {
                if (ReferenceEquals(e.Content, this))
                {
                    shownBy = e.Navigator;
                    OnNavigatedTo(e);
                }
                else if (shownBy != null && ReferenceEquals(e.Navigator, shownBy))
                {
                    shownBy = null;
                    OnNavigatedFrom(e);
                }
            };
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }
}
