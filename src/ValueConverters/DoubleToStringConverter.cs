using System;
using System.Windows.Data;

namespace CobraMote.ValueConverters
{
    /// <summary>
    /// Convert double to string in the present culture.
    /// Use *this* converter when the target of the conversion is a Text field, that allows
    /// the user to modify it's content.
    /// Normal/default double-to-string conversions don't work because the Text field cant
    /// be converted back, due to strings might taking form of "1." or "12." that will throw
    /// exceptions.  The XAML Text field doesnt seem to recognize that it has to handle 
    /// ValidatesOnExceptions and skips this.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleToStringConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert saved double to string
            double theDouble = (double)value;

            // NaN is shown as "0" rather than the NaN symbol, so the text box never holds text
            // that cannot be parsed back.
            if (Double.IsNaN(theDouble))
            {
                return System.Convert.ToString(0); 
            }

            // Fixed to one decimal place, so 3.14159 shows as "3.1" and 2 shows as "2.0".
            return theDouble.ToString("F1");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty box becomes 0.0; a null value throws here rather than returning 0.0.
            if (string.IsNullOrEmpty(value.ToString()))
            {
                return 0.0;
            }

            string valueString = value.ToString();
            double retValue;

            // Parses with the current thread culture, not the culture argument passed in.
            if (Double.TryParse(valueString, out retValue))
            {
                return retValue;            // Convert string to valid double -- return value;
            }
            else
            {
                // Unparseable text is handed back unchanged as a string instead of throwing.
                return value;               // Return what you were given, as string -- best effort
            }
        }
    }
}
