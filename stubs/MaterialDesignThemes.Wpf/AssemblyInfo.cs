// A small stand-in for the MaterialDesignThemes package (MaterialDesignThemes.Wpf), which is not
// served here. Tells WPF that the default style of DialogHost is in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
