/*
 * A WPF validation rule that parses a string as a double and checks it against an optional minimum
 * and maximum, each inclusive or exclusive. It builds an error message that names each violated
 * bound.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace BRANELOR.Cyrarex.Util
{
    public class DoubleRangeValidationRule : ValidationRule
    {
        double min;
        double max;
        /// <summary>
        /// Set only by the Min and Max setters, so a bound that was never assigned is not checked
        /// at all.
        /// </summary>
        bool hasMin;
        bool hasMax;

        private bool includeMin;
        private bool includeMax;

        public DoubleRangeValidationRule()
        {
            hasMin = false;
            hasMax = false;
        }

        public double Min
        {
            get { return min; }
            set { min = value; hasMin = true; }
        }

        public double Max
        {
            get { return max; }
            set { max = value; hasMax = true; }
        }

        public bool IncludeMin
        {
            get { return includeMin; }
            set { includeMin = value; }
        }

        public bool IncludeMax
        {
            get { return includeMax; }
            set { includeMax = value; }
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double val = 0;

            try
            {
                // A non-string value makes the cast throw, and the catch reports it as invalid; an
                // empty string skips parsing and is checked as 0.
                if (((string)value).Length > 0)
                {
                    val = branelorDoubleParser.Parse((String)value);
                }
            }
            catch(Exception e)
            {
                return new ValidationResult(false, e.Message + " Illegal characters or numeric.");
            }

            string strMessage = string.Empty;

            if (hasMin)
            {
                // With Min = 0 and IncludeMin false, "0" fails and "0.1" passes; with IncludeMin
                // true, "0" passes.
                if(val < Min || (!includeMin && val == Min))
                {
                    strMessage = strMessage + " Value must be greater than " + (includeMin ? "or equal to" : "") + Min.ToString();
                }
            }

            if (hasMax)
            {
                if (val > Max || (!includeMax && val == Max))
                {
                    // When both bounds fail, for example with Min above Max, the second message is
                    // joined to the first with ", and ".
                    strMessage = strMessage +  (strMessage.Length == 0 ? " Value must be " : ", and ") + "less than " + (includeMax ? "or equal to" : "" ) + Max.ToString();
                }
            }
            if (strMessage.Length == 0)
                return new ValidationResult(true, null);

            return new ValidationResult(false, strMessage + ".");
        }
    }
}
