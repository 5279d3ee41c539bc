/*
 * Regex checks that report whether a string reads as a number, an integer or a non-integer number.
 * Each returns false for null or whitespace.
 */
using System.Text.RegularExpressions;

namespace BRANELOR.Cyrarex.Util {
	public static class CommonStringTests{
		private static Regex mFloatRegex = new Regex(@"^[0-9]*(\.[0-9]+)?([eE][-+]?[0-9]+)?\s*[fF]{0,1}$", RegexOptions.Compiled);
		private static Regex mIntegerRegex = new Regex(@"^[0-9]+\s*[fF]{0,1}$", RegexOptions.Compiled);
		
		public static bool IsNumber(string value) { return !string.IsNullOrWhiteSpace(value) && mFloatRegex.IsMatch(value); }
		public static bool IsInteger(string value) { return !string.IsNullOrWhiteSpace(value) && mIntegerRegex.IsMatch(value); }
		/// <summary>
		/// "12" and "12 f" count as integers, so they are not floats. "1.5" and "1.5e3" match only
		/// the float pattern, so they are floats.
		/// </summary>
		public static bool IsFloat(string value) { return !string.IsNullOrWhiteSpace(value) && !mIntegerRegex.IsMatch(value) && mFloatRegex.IsMatch(value); }
	}
}
