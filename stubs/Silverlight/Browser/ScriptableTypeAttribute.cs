// Stand-in for Silverlight's mark of a type whose public members the hosting page's script may call.
namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }
}
