/*
 * A WPF validation rule that rejects input when RegexPattern matches anywhere in the value's
 * string form, returning ErrorMessage.
 */
using System.Windows.Controls;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BRANELOR.Cyrarex.Util
{
    public class DisallowRegexValidationRule : ValidationRule
    {
        string pattern;
        string error;

        public DisallowRegexValidationRule()
        {  }

        public string RegexPattern
        {
            get { return pattern; }
            set { pattern = value; }
        }

        public string ErrorMessage
        {
            get { return error; }
            set { error = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string str = value.ToString();

            // Match searches the whole string unless the pattern is anchored. For example, the
            // pattern "[<>]" rejects "a<b" and accepts "ab".
            Match m = Regex.Match(str, RegexPattern);
            
            if(m.Success)   // we failed to match disallow
            {
                return new ValidationResult(false, ErrorMessage);
            }
            
            return new ValidationResult(true, null);
        }
    }
}
