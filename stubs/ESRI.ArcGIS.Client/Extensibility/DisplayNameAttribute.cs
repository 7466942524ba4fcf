// Stand-in for the mapping client API's application extensibility: the name an extension is listed under.
namespace ESRI.ArcGIS.Client.Extensibility
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
