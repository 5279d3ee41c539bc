namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Writes numbers in NumberHandlerCulture, so that branelorDoubleParser reads them back.
    /// </summary>
    public static class branelorNumberToStringHandler
    {
        public static string ToStringStandard(double value)
        {
            return value.ToString(NumberHandlerCulture.Culture);
        }
    }
}
