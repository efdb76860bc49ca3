using System.Windows;

// Default control styles live in Themes/Generic.xaml of this assembly; there are no per-OS-theme
// dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
