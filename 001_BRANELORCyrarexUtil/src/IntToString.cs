using System;
using System.Globalization;
using System.Windows.Data;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    ///  Cyrarex Int to String Converter
    ///  
    ///  Project: Core Utility
    ///
    /// @project Core Utility
    /// @since 8.4.3
    /// </summary>
    /// <remarks>
    /// These classes allow ints to be converted to strings in a more human readable format.
    /// </remarks>

    public class IntToString
    {
        /// <summary>
        /// Returns the given cardinal number as an ordinal number.
        /// </summary>
        /// <param name="num">
        /// An integer cardinal number to be returned as an ordinal.
        /// (ex. 1 => "1st")
        /// </param>
        /// <returns>
        /// A string of the given number as an ordinal number.
        /// </returns>
        public static string IntToStringOrdinal(int num)
        {
            // Zero and negative numbers are returned without a suffix.
            if(num <= 0)
                return num.ToString();

            // If the number is in the teens, it always has a "th" ending.
            int mod = num % 100;
            // 11, 12 and 13 (and 111, 212 and so on) take the default suffix even though their
            // last digit is 1, 2 or 3.
            switch(mod)
            {
                case 11:
                case 12:
                case 13:
                    return num + ResourceStrings.CyrarexUtil_IntToString_ordinalSuffixDefault;
            }

            // Check to see what the end of the number is to determine the correct ending.
            switch(num % 10)
            {
                // After the teens check: for example, 21 takes the "one" suffix while 11 was
                // already handled.
                case 1:
                    return num + ResourceStrings.CyrarexUtil_IntToString_ordinalSuffixOne;
                case 2:
                    return num + ResourceStrings.CyrarexUtil_IntToString_ordinalSuffixTwo;
                case 3:
                    return num + ResourceStrings.CyrarexUtil_IntToString_ordinalSuffixThree;
                default:
                    return num + ResourceStrings.CyrarexUtil_IntToString_ordinalSuffixDefault;
            }
        } // End IntToStringOrdinal
    } // End IntToString


    /// <summary>
    /// Convert unboxes straight to int, so a value of any other type throws InvalidCastException.
    /// </summary>
    [ValueConversion(typeof(int), typeof(String))]
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values.
            return String.Format(ResourceStrings.CyrarexUtil_IntToString_valueToIntTemplate, (int)value);
        } // End Convert


        /// <summary>
        /// Text that does not parse returns null instead of a default number.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int retValue = 0;
            if (Int32.TryParse(value as string, out retValue))
                return retValue;
            else
                return null;
        } // End ConvertBack
    } // End IntToStringConverter
} // end BRANELOR.Cyrarex.Util namespace
