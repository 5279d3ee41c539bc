using System;
using System.Globalization;
using System.Windows.Controls;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Cyrarex Integer Range Validation Rule
    /// 
    /// Project: Core Utility
    /// 
    /// @project Core Utility
    /// @since 8.5.3
    /// </summary>
    /// <remarks>
    /// This class provides WPF validation capabilities with regard to integer
    /// value.  Users can use this class to provide assurance that a user has
    /// entered a valid integer value.
    /// </remarks>
    public class IntRangeValidationRule : ValidationRule
    {
        /// <summary>
        /// Bounds are stored separately from the flags recording whether they were ever set, so a
        /// bound of 0 is not mistaken for "no bound".
        /// </summary>
        private int minVal;
        private int maxVal;
        private bool minSpecified;
        private bool maxSpecified;

        /// <summary>
        /// Both default to false, so set bounds are exclusive unless IncludeMin or IncludeMax is
        /// turned on.
        /// </summary>
        private bool includeMin;
        private bool includeMax;

        /// <summary>
        /// Create an integer validation rule.
        /// </summary>
        public IntRangeValidationRule()
            : base()
        {
            minSpecified = false;
            maxSpecified = false;
        }

        /// <summary>
        /// Gets/sets the minimum value of this valid range.  Note that if a range is specified,
        /// the value you set here must be less than or equal to the maximum value.
        /// </summary>
        public int Min
        {
            get { return minVal; }
            // Setting the value also switches the lower-bound check on; it cannot be switched off
            // again.
            set { minVal = value; minSpecified = true; }
        }

        /// <summary>
        /// Gets/sets the maximum value of this valid range.  Node than if a range is specified,
        /// the value you set here must be greater than or equal to the minimum value.
        /// </summary>
        public int Max
        {
            get { return maxVal; }
            // Setting the value also switches the upper-bound check on; min and max are never
            // checked against each other.
            set { maxVal = value; maxSpecified = true; }
        }

        /// <summary>
        /// Set/Get whether or not to include edge values in the valid return values.
        /// </summary>
        public bool IncludeMin { get { return includeMin; } set { includeMin = value; } } // IncludeMin
        
        /// <summary>
        /// Set/Get whether or not to include edge values in the valid return values.
        /// </summary>
        public bool IncludeMax { get { return includeMax; } set { includeMax = value; } } // IncludeMax

        // Overridden member to validate object conditions.  The value given here is expected
        // to be the string content of the control.
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // An empty string is not parsed and counts as 0, which is then checked against the
            // bounds.
            int val = 0;
            try
            {
                // A non-string value throws InvalidCastException, and a null value throws
                // NullReferenceException; both are caught below and reported as invalid input.
                if (((string)value).Length > 0)
                    val = Int32.Parse((String)value);
            }
            catch (Exception e)
            {
                // The exception's own message comes before the resource text.
                return new ValidationResult(false, e.Message + logs.CyrarexUtil.msgsValueNotValidInteger);
            } // end try/catch

            String result = String.Empty;
            if (minSpecified)
            {
                // Equal to the minimum fails unless IncludeMin is set; for example, Min=5 accepts
                // 5 only with IncludeMin.
                if ((val < Min) || (!includeMin && (val == Min)))
                    result = result + @"The specified value is not in range.  The value must be greater than " + 
                        (includeMin ? "or equal to " : "") + Min;
            } // End Min Specified

            if (maxSpecified)
            {
                // The maximum message is appended after any minimum message, and the prefix is
                // added only when no minimum message came first.
                if ((val > Max) || (!includeMax && (val == Max)))
                    result = result + (result.Length == 0 ? "The specified value is not in range: " : "") + 
                        @"The value must be less than " + (includeMax ? "or equal to " : "") + Max;
            } // End Max Specified

            // An empty message means every specified bound passed; with no bound set, any whole
            // number is valid.
            if (result.Length == 0)
                return new ValidationResult(true, null);
            else
                return new ValidationResult(false, result + ".");
        } // End Validate
    } // End Class
} // End namespace
