/*
 * Maps a bool binding value to a shared system brush, IndianRed for true and LightGreen for false,
 * for one-way display; converting back throws NotSupportedException.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;

namespace CobraMote.ValueConverters
{
    /// <summary>
    /// Convert true/false to red/green indicator.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Brush))]
    public class BoolToRedOrGreenColorConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value makes the cast throw rather than fall back to a colour.
            return ((bool)value) ? Brushes.IndianRed : Brushes.LightGreen; 
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
