using System.Windows;

// Default styles of this assembly's controls (ChromeWindow, WindowGlow, buttons, text boxes)
// are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
