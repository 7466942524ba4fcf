// Stand-in for the members a Silverlight Application has and a WPF Application lacks (C# 14 extension members): the
// plug-in host, the root visual, the unhandled-exception event (fed by WPF's dispatcher event) and the out-of-browser flag.
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Browser;
using System.Windows.Interop;
using System.Windows.Threading;

namespace System.Windows
{
    public static class ApplicationExtensions
    {
        private sealed class State
        {
            public SilverlightHost Host;
            public UIElement RootVisual;
            public EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
            public bool UnhandledExceptionHooked;
        }

        private static readonly ConditionalWeakTable<Application, State> states = new ConditionalWeakTable<Application, State>();

        private static State GetState(Application app)
        {
            return states.GetValue(app, a => new State());
        }

        extension(Application app)
        {
            public SilverlightHost Host
            {
                get
                {
                    State state = GetState(app);
                    lock (state)
                    {
                        if (state.Host == null)
                            state.Host = new SilverlightHost(Environment.GetCommandLineArgs().Skip(1));
                        return state.Host;
                    }
                }
            }

            /// <summary>
            /// The element the application shows; setting it shows it in the application's main window.
            /// </summary>
            public UIElement RootVisual
            {
                get { return GetState(app).RootVisual; }
                set
                {
                    GetState(app).RootVisual = value;
                    if (app.MainWindow == null)
                    {
                        app.MainWindow = new Window();
                        app.MainWindow.Content = value;
                        app.MainWindow.Show();
                    }
                    else
                    {
                        app.MainWindow.Content = value;
                    }
                }
            }

            public EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException
            {
                get { return GetState(app).UnhandledException; }
                set
                {
                    State state = GetState(app);
                    state.UnhandledException = value;
                    if (state.UnhandledExceptionHooked)
                        return;
                    state.UnhandledExceptionHooked = true;
                    app.DispatcherUnhandledException += (sender, e) =>
                    {
                        EventHandler<ApplicationUnhandledExceptionEventArgs> handler = state.UnhandledException;
                        if (handler == null)
                            return;
                        var args = new ApplicationUnhandledExceptionEventArgs(e.Exception, e.Handled);
                        handler(sender, args);
                        e.Handled = args.Handled;
                    };
                }
            }

            /// <summary>
            /// False while the hosting page is there to script, which the in-memory page always is.
            /// </summary>
            public bool IsRunningOutOfBrowser
            {
                get { return !HtmlPage.IsEnabled; }
            }
        }
    }
}
