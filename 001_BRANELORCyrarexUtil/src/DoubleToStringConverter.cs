/*
 * A two-way WPF converter that formats a double with NumberHandlerCulture and parses text back
 * with branelorDoubleParser.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BRANELOR.Cyrarex.Util
{
    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Format(NumberHandlerCulture.Culture, "{0}", (double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double dbl = 0;
            if (branelorDoubleParser.TryParse(value as string, out dbl))
            {
                return dbl;
            }
            else
            {
                // Text that TryParse rejects becomes null instead of throwing.
                return null;
            }
        }
    }
}
