// Stand-in for the mapping framework's loader of satellite resource packages. A Silverlight application downloads its
// translations as a separate package; built as WPF, the translations are satellite assemblies in a folder named after
// the language beside the application, which the runtime finds itself, so loading only hands on to the caller.
namespace ESRI.ArcGIS.Mapping.Core.SatelliteResources
{
    using System;
    using System.IO;

    public class Xap
    {
        /// <summary>
        /// True when the application has translations for the language (a folder of satellite assemblies named after it).
        /// </summary>
        public bool IsSupportedLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
                return false;
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, language);
            return Directory.Exists(folder) && Directory.GetFiles(folder, "*.resources.dll").Length > 0;
        }

        public void Load(string packageUri, EventHandler completed)
        {
            if (completed != null)
                completed(this, EventArgs.Empty);
        }
    }
}
