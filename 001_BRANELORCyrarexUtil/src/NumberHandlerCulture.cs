using System.Globalization;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// The culture numbers are shown and parsed in, whatever the user's settings: a point as the
    /// decimal separator, so that numbers read back as they were written.
    /// </summary>
    public static class NumberHandlerCulture
    {
        public static CultureInfo Culture
        {
            get { return CultureInfo.InvariantCulture; }
        }
    }
}
