// Stand-in for the mapping framework's migration of stored settings written by older versions. The stand-in knows one
// version, the current one, so a map configuration is handed back as it is and the add-in list needs no change.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Mapping.Core;

    public static class Migration
    {
        public static string MigrateMapConfiguration(string mapConfiguration)
        {
            return mapConfiguration;
        }

        public static void MigrateAddIns(IEnumerable<ExtensionCommand> extensionCommands)
        {
        }
    }
}
