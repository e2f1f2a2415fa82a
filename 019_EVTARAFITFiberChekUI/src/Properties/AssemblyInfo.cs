using System.Windows;

// The default templates of the program's own controls (CustomWindow, SimpleSelector, FocusMeter,
// StatusBarViewPanel) are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
