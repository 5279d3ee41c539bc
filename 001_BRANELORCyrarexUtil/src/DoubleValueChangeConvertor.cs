/*
 * A two-way WPF converter that shifts a double by Difference and shifts it back. For example, with
 * Difference = 5, Convert turns 10 into 15 and ConvertBack turns 15 into 10.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BRANELOR.Cyrarex.Util
{
    [ValueConversion(typeof(double), typeof(double))]
    public class DoubleValueChangeConvertor : IValueConverter
    {
        double diff;

        public DoubleValueChangeConvertor()
        {
        }

        public double Difference
        {
            get { return diff; }
            set { diff = value; }
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double is shifted; null or any other type, even an int, returns the int
            // 0 rather than a double.
            if (value == null || value.GetType() != typeof(double))
                return 0;

            double db = (double)value;
            return db + Difference;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(double))
                return 0;
            
            double db = (double)value;
            return db - Difference;
        }
    }
}
