// Stand-in for Silverlight's HyperlinkButton (drawn as a WPF button): a button that, when clicked, navigates the named frame to its NavigateUri
// (or, with no target, the window's navigation service).
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class HyperlinkButton : Button
    {
        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName", typeof(string), typeof(HyperlinkButton), new PropertyMetadata(null));

        public Uri NavigateUri
        {
            get { return (Uri)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

        public string TargetName
        {
            get { return (string)GetValue(TargetNameProperty); }
            set { SetValue(TargetNameProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri == null)
                return;
            // FindName looks only in the button's name scope, and an absolute address never
            // reaches a browser; Silverlight opens such addresses in the browser window named by
            // TargetName.
            Frame frame = string.IsNullOrEmpty(TargetName) ? null : FindName(TargetName) as Frame;
            if (frame != null)
            {
                frame.Navigate(NavigateUri);
                return;
            }
            NavigationService service = NavigationService.GetNavigationService(this);
            if (service != null)
                service.Navigate(NavigateUri);
        }
    }
}
