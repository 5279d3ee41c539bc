/*
 * Formats a time given in seconds as text for a multi-binding, picking one of two number formats
 * according to a Boolean flag.
 */
namespace BRANELOR.Cyrarex.Util
{
    using System;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Resources;

    /// <summary>
    /// 秒數轉動畫時間的轉換器。
    /// </summary>
    public class AnimationTimeConverter : IMultiValueConverter
    {
        /// <summary>
        /// 秒數轉動畫時間。
        /// </summary>
        /// <param name="values">秒數，和是否顯示毫秒。</param>
        /// <param name="targetType">目標類型(字符串)。</param>
        /// <returns>轉換後的動畫時間。</returns>
        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Exactly two values are required: first a boxed Single, then a Boolean. A double, an
            // int or a wrong count returns String.Empty rather than throwing, so the target shows
            // empty text.
            if (values == null || values.Count() != 2 || !(values[0] is Single) || !(values[1] is Boolean))
            {
                return String.Empty;
            }

            Single timeInSec = (Single)values[0];
            Boolean displayMillisec = (Boolean)values[1];

            String resultText;

            // The two branches differ only in their format strings. Both format with
            // NumberHandlerCulture.Culture rather than the culture argument, so the output does
            // not follow the binding's culture.
            if (displayMillisec == false)
            {
                resultText = String.Format(
                    l.dn(-975074368), timeInSec.ToString(l.dn(-975074357), NumberHandlerCulture.Culture));
            }
            else
            {
                resultText = String.Format(l.dn(-975074348)
                    , timeInSec.ToString(l.dn(-975074396), NumberHandlerCulture.Culture));
            }

            return resultText;
        }

        /// <summary>
        /// 不支援反向轉換。
        /// </summary>
        /// <throws> NotSupportedException </throws>
        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only. Any write back from the target throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
