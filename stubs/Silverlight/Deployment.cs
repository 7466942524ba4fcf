// Stand-in for Silverlight's deployment of the running application: its dispatcher is the application's UI dispatcher.
using System.Windows.Threading;

namespace System.Windows
{
    public sealed class Deployment
    {
        private static readonly Deployment current = new Deployment();

        private Deployment()
        {
        }

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher
        {
            get { return Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher; }
        }
    }
}
