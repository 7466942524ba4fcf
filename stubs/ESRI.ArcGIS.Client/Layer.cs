// Stand-in for the mapping client API: the base of every map layer (a DependencyObject, since attached properties are set on it).
namespace ESRI.ArcGIS.Client
{
    using System.Windows;

    public abstract class Layer : DependencyObject
    {
    }
}
