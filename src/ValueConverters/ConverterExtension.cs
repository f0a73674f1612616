using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace CobraMote.ValueConverters
{
    /// <summary>
    /// A value converter that can be used directly in XAML as a markup extension, e.g.
    /// Converter={vc:DoubleToStringConverter}.
    /// </summary>
    public abstract class ConverterExtension : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
