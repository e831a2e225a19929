// A plain stand-in for Syncfusion.SfChart.WPF, which is not served here; only the members this
// project calls. Maps the vendor's XAML namespace URI to this namespace, so XAML written with
// xmlns:syncfusion="http://schemas.syncfusion.com/wpf" finds these types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Charts")]
[assembly: XmlnsPrefix("http://schemas.syncfusion.com/wpf", "syncfusion")]
