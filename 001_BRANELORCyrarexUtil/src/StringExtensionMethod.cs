namespace BRANELOR.Cyrarex.Util
{
	public static class StringExtensionMethod
	{
		/// <summary>
		/// True when the string holds any of the given characters.
		/// </summary>
		public static bool Contains(this string Text, params char[] AnyOf)
		{
			return Text.IndexOfAny (AnyOf) >= 0;
		}
	}
}
