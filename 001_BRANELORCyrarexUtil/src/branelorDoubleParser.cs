using System.Globalization;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Parses doubles in NumberHandlerCulture, so that a point is always the decimal separator.
    /// </summary>
    public static class branelorDoubleParser
    {
        public static double Parse(string text)
        {
            return double.Parse(text, NumberStyles.Float, NumberHandlerCulture.Culture);
        }

        public static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, NumberHandlerCulture.Culture, out value);
        }
    }
}
