using System.Collections.Generic;

namespace BRANELOR.Cyrarex.Util
{
	public static class DictionaryExtensionMethod
	{
		/// <summary>
		/// This is the extension method that checks to see if a key exists in an given dictionary, and if not, returns a default value (null for reference types;
		/// 0 for ints, longs, bools, and floats).
		/// </summary>
		/// <typeparam name="K">
		/// The type of the dictionary's keys.
		/// </typeparam>
		/// <typeparam name="V">
		/// The type of the dictionary's values.
		/// </typeparam>
		/// <param name="Dict">
		/// The dictionary to look the key up in.
		/// </param>
		/// <param name="Key">
		/// A object of type K to lookup and return from the first argument, Dict.
		/// </param>
		public static V ItemOrDefault<K, V>(this Dictionary<K, V> Dict, K Key)
		{
			// Looks the key up twice. A null Key makes ContainsKey throw ArgumentNullException.
			if (Dict.ContainsKey (Key)) {
				return Dict [Key];
			}
			return default(V);
		}
	}
}
