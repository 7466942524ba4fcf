/*
 * Loads files embedded in this assembly under the fixed Embedded resource prefix, returning either
 * the whole text or an open stream.
 */
using System.IO;
using System.Reflection;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class EmbeddedFileHelper
    {
        /// <summary>
        /// Reads the whole resource as text. If no resource has that name, the stream is null and
        /// the StreamReader constructor throws.
        /// </summary>
        public static string GetEmbeddedFileContent(string filename)
        {
            string content = string.Empty;
            Assembly assembly = Assembly.GetExecutingAssembly();

            string candidate_path = "ESRI.ArcGIS.Mapping.SharePoint.Core.Embedded." + filename;
            using (Stream stream = assembly.GetManifestResourceStream(candidate_path))
            {
                using (StreamReader s = new StreamReader(stream))
                {
                    content = s.ReadToEnd();
                }
            }
            return content;
        }

        /// <summary>
        /// Returns null when no resource has that name. Otherwise the caller owns the returned
        /// stream and must dispose it.
        /// </summary>
        public static Stream GetEmbeddedFileStream(string filename)
        {
            Stream result = null;
            Assembly assembly = Assembly.GetExecutingAssembly();

            string candidate_path = "ESRI.ArcGIS.Mapping.SharePoint.Core.Embedded." + filename;
            result = assembly.GetManifestResourceStream(candidate_path);

            return result;
        }
    }
}
