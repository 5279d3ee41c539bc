using System;
using System.Windows.Data;

namespace BRANELOR.Cyrarex.Util
{
	/// <summary>
	/// Represents a DateTimeValueConvertor.
	/// </summary>
	[ValueConversion (typeof(string), typeof(DateTime))]
	public class DateTimeValueConvertor : IValueConverter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeValueConvertor"/> class.
		/// </summary>
		public DateTimeValueConvertor()
		{
		}

		/// <summary>
		/// Convert the specified value.
		/// </summary>
		/// <returns>The convert.</returns>
		/// <param name="value">Value.</param>
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only a boxed DateTime is formatted, as a culture short date. Anything else,
			// including a string, shows as empty.
			if (value == null || value.GetType () != typeof(DateTime)) {
				return string.Empty;
			}
			return ((DateTime)value).ToShortDateString ();
		}

		/// <summary>
		/// Convert back the specified value.
		/// </summary>
		/// <returns>The back.</returns>
		/// <param name="value">Value.</param>
		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value.GetType () != typeof(string)) {
				return null;
			}
			DateTime time;
			// Text that cannot be parsed gives UnsetValue, so the binding reports a conversion
			// error and the source keeps its value.
			if (!DateTime.TryParse ((string)value, out time)) {
				return System.Windows.DependencyProperty.UnsetValue;
			}
			return time;
		}
	}
}
