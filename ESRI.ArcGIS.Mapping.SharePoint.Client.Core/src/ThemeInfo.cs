/*
 * Tells WPF that the default styles of this library's controls are in its own Themes/Generic.xaml
 * (Silverlight finds that file without being told).
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
