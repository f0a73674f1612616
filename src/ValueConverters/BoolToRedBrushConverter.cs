/*
 * Maps a bool binding value to one of two dark-red brushes, the brighter for true and the dimmer
 * for false, so a lamp looks lit or unlit; converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace CobraMote.ValueConverters
{
    /// <summary>
    /// Convert true/false to red/grey lamp indicator.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Brush))]
    public class BoolToRedBrushConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs an actual bool, so null or any other type throws instead of
            // picking a brush.
            return ((bool)value) ? mLampOn : mLampOff; 
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private readonly Brush mLampOff = new SolidColorBrush(Color.FromArgb(255, 106, 0, 0));
        private readonly Brush mLampOn = new SolidColorBrush(Color.FromArgb(255, 190, 0, 0));
    }
}
