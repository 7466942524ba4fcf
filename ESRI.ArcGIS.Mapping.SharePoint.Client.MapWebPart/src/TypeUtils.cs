using System;
using ESRI.ArcGIS.Client.Extensibility;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    /// <summary>
    /// A class of utility methods to handle various situations related to System.Type.
    /// </summary>
    internal class TypeUtils
    {
        /// <summary>
        /// Determines whether a System.Type implements the ISupportsConfiguration interface.
        /// </summary>
        /// <param name="type">The System.Type type.</param>
        internal static bool DoesTypeImplementISupportsConfiguration(Type type)
        {
            return doesTypeImplementInterface(type, typeof(ISupportsConfiguration));
        }

        /// <summary>
        /// Determines whether a System.Type implements the IToggleCommand interface.
        /// </summary>
        /// <param name="type">The System.Type type.</param>
        internal static bool DoesTypeImplementIToggleCommand(Type type)
        {
            return doesTypeImplementInterface(type, typeof(IToggleCommand));
        }

        private static bool doesTypeImplementInterface(Type type, Type interfaceType)
        {
            if (type != null && interfaceType != null)
            {
                Type[] interfaces = type.GetInterfaces();
                if (interfaces != null)
                {
                    foreach (Type t in interfaces)
                    {
                        if (interfaceType.Equals(t))
                            return true;
                    }
                }
            }
            return false;
        }
    }

}
