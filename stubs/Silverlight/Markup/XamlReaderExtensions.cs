// Stand-in for Silverlight's XamlReader.Load(string) (C# 14 static extension member), handed on to WPF's XamlReader.Parse.
namespace System.Windows.Markup
{
    public static class XamlReaderExtensions
    {
        extension(XamlReader)
        {
            public static object Load(string xaml)
            {
                return XamlReader.Parse(xaml);
            }
        }
    }
}
