// Stand-in for the mapping framework: the exported (public, creatable) types of the loaded extension assemblies that
// derive from or implement a given type.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class AssemblyManager
    {
        private static readonly List<Assembly> assemblies = new List<Assembly>();

        public static void AddAssembly(Assembly assembly)
        {
            if (assembly != null && !assemblies.Contains(assembly))
                assemblies.Add(assembly);
        }

        public static IEnumerable<Type> GetExportsForType(Type type)
        {
            return assemblies.SelectMany(a => a.GetExportedTypes())
                .Where(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
        }
    }
}
