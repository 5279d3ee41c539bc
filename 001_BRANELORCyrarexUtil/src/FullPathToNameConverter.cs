/*
 * One-way WPF binding converter that displays only the last segment of a path string, so
 * ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.IO;

namespace BRANELOR.Cyrarex.Util
{
    [ValueConversion(typeof(string), typeof(string))]
    public class FullPathToNameConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value becomes null here, and Path.GetFileName returns null for null, so
            // the target shows nothing.
            return System.IO.Path.GetFileName(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
