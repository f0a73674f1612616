using System;
using System.Globalization;
using System.Windows.Data;

namespace CobraMote.ValueConverters
{
    /// <summary>
    /// Shows a channel reading (output to input voltage ratio, in ohms) as text: "Open" above the
    /// upper bound, "Short" below the lower bound, an empty text when there is no output signal,
    /// else the value.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class ImpedanceDoubleToStringConverter : ConverterExtension
    {
        /// <summary>
        /// The reading CobraNetConversions.VoltageScaling gives when there is no output signal.
        /// </summary>
        public const double NoReading = -10;

        public const double OpenAbove = 100;

        public const double ShortBelow = 1;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var impedance = (double)value;

            if (impedance == NoReading)
            {
                return string.Empty;
            }

            if (impedance > OpenAbove)
            {
                return "Open";
            }

            if (impedance < ShortBelow)
            {
                return "Short";
            }

            return impedance.ToString("F1", culture ?? CultureInfo.CurrentCulture);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
