namespace BRANELOR.Cyrarex.ProjectImporter
{
	// The kind of content held on a single line of a keyword file.
	internal enum LineType
	{
		section,
		keyword,
		entries,
		comment,
		whitespace,
		undetermined
	}

	// A line of a keyword file together with its kind.
	internal class TypedLine
	{
		/// <summary>
		/// Raw line text, stored together with its kind.
		/// </summary>
		internal string		Line;
		internal LineType	Type;

		internal TypedLine(string TheLine, LineType TheType)
		{
			Line = TheLine;
			Type = TheType;
		}
	}
}
