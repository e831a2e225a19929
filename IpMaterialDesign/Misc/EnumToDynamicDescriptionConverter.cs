/*
 * Binding converter that turns an enum value into its localized description through
 * LocalizedDescription. ConvertBack returns null, so it only works one way. ProvideValue returns
 * the instance itself, so the converter can be written inline in XAML as a markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using IpFuncLib.Helpers;

namespace IpMaterialDesign.Misc
{
    [ValueConversion(typeof(Enum), typeof(ValueDescription))]
    public class EnumToDynamicDescriptionConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.To<Enum>().LocalizedDescription();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
