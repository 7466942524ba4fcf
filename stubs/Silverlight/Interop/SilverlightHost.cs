// Stand-in for the Silverlight plug-in host of an application: the package address, the init parameters the hosting
// page wrote (here the command line's key=value pairs, comma separated as in the plug-in's initParams) and the content area.
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        private Uri source;

        internal SilverlightHost(IEnumerable<string> args)
        {
            InitParams = ParseInitParams(args);
            Content = new Content();
        }

        /// <summary>
        /// The address the application was loaded from; by default the file of the program.
        /// </summary>
        public Uri Source
        {
            get
            {
                if (source == null)
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    source = new Uri(entry != null ? entry.Location : AppDomain.CurrentDomain.BaseDirectory);
                }
                return source;
            }
            set { source = value; }
        }

        public IDictionary<string, string> InitParams { get; private set; }

        public Content Content { get; private set; }

        internal static IDictionary<string, string> ParseInitParams(IEnumerable<string> args)
        {
            var initParams = new Dictionary<string, string>();
            if (args == null)
                return initParams;
            foreach (string arg in args)
            {
                foreach (string pair in (arg ?? string.Empty).Split(','))
                {
                    int index = pair.IndexOf('=');
                    if (index > 0)
                        initParams[pair.Substring(0, index).Trim()] = pair.Substring(index + 1).Trim();
                }
            }
            return initParams;
        }
    }
}
