/*
 * One-way WPF binding converter that shows a bound path relative to the folder of another path
 * passed as the converter parameter, using the CommonOperations helpers.
 */
using System;
using System.Windows.Data;
using System.IO;
using BRANELOR.Cyrarex.Util.IO;

namespace BRANELOR.Cyrarex.Util
{
    [ValueConversion(typeof(string), typeof(string))]
    public class FullToRelativeFileNameConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string context = parameter as string;
            string target = value as string;

            // If either string fails IsValidPath, the original value passes through unchanged.
            if ((!CommonOperations.IsValidPath(target)) || (!CommonOperations.IsValidPath(context)))
                return value;
           
            // The parameter is taken as a file path, so its containing directory becomes the base
            // of the relative path.
            return CommonOperations.GetRelativePath(target, Path.GetDirectoryName(context), true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
