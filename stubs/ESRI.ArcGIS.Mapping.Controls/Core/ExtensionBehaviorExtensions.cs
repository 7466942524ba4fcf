// Stand-in for the mapping framework: the map behavior made for an extension behavior while the app runs (C# 14
// extension member, kept beside the stored data so that ExtensionBehavior stays a plain data class).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.CompilerServices;
    using System.Windows.Interactivity;
    using ESRI.ArcGIS.Client;

    public static class ExtensionBehaviorExtensions
    {
        private static readonly ConditionalWeakTable<ExtensionBehavior, Behavior<Map>> mapBehaviors =
            new ConditionalWeakTable<ExtensionBehavior, Behavior<Map>>();

        extension(ExtensionBehavior extensionBehavior)
        {
            public Behavior<Map> MapBehavior
            {
                get
                {
                    Behavior<Map> behavior;
                    return mapBehaviors.TryGetValue(extensionBehavior, out behavior) ? behavior : null;
                }
                set
                {
                    mapBehaviors.Remove(extensionBehavior);
                    if (value != null)
                        mapBehaviors.Add(extensionBehavior, value);
                }
            }
        }
    }
}
