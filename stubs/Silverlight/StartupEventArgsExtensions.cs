// Stand-in for Silverlight's StartupEventArgs.InitParams (C# 14 extension member): the init parameters of the running
// application's plug-in host, or those of the startup arguments when no application runs.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Interop;

namespace System.Windows
{
    public static class StartupEventArgsExtensions
    {
        private static readonly ConditionalWeakTable<StartupEventArgs, IDictionary<string, string>> initParams =
            new ConditionalWeakTable<StartupEventArgs, IDictionary<string, string>>();

        extension(StartupEventArgs e)
        {
            public IDictionary<string, string> InitParams
            {
                get
                {
                    if (Application.Current != null)
                        return Application.Current.Host.InitParams;
                    return initParams.GetValue(e, args => SilverlightHost.ParseInitParams(args.Args));
                }
            }
        }
    }
}
