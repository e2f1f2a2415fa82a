// Stand-in for Prism 4 (Microsoft.Practices.Prism): maps the XAML namespace http://www.codeplex.com/prism, by
// which views name the RegionManager attached properties, to Microsoft.Practices.Prism.Regions.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.codeplex.com/prism", "Microsoft.Practices.Prism.Regions")]
