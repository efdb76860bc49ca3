using System.Windows;

// ApertureFormControl's default style lives in Themes/Generic.xaml of this assembly; there are no
// per-OS-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
