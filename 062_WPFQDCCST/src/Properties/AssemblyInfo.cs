using System.Windows;

// The default templates of SolteNix.UI's QSlider and QSwitchButton are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
