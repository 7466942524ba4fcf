// Stand-in for the mapping framework's general helpers: the values of an enumeration, in declaration order.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class Utility
    {
        public static List<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }
    }
}
