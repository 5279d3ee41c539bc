using System;
using System.Globalization;
using System.Windows.Data;

namespace BRANELOR.Cyrarex.Util
{
    [ValueConversion(typeof(double), typeof(bool))]
    public class DoubleGreaterValueConvertor : IValueConverter
    {
        /// <summary>
        /// Converts the provided value as bool, doing value > parameter
        /// </summary>
        /// <param name="value">the double object</param>
        /// <param name="targetType"></param>
        /// <param name="parameter">the value to compare</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double base_value = 0;
            // A missing or unparseable parameter leaves the threshold at 0. A string is parsed
            // with the current culture.
            if (parameter != null)
            {
                if (parameter is double)
                {
                    base_value = (double)parameter;
                }
                else if (parameter is string)
                {
                    double.TryParse(  (string)parameter, out base_value);
                }
            }

            // A null or non-double value throws here.
            return ((double)value > base_value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
