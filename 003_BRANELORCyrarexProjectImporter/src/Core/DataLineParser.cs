using System;
using System.Collections.Generic;
using System.Text;

namespace BRANELOR.Cyrarex.Core
{
    /// <summary>
    /// Splits the data lines of keyword files into their comma-separated fields.
    /// </summary>
    public static class DataLineParser
    {
        /// <summary>
        /// How a tagged field (such as "SET=") is returned. ParameterString and Generator fields
        /// stay where they are in the line, so "GEN=1, 10, 2" gives "GEN=1", "10", "2".
        /// TagSingleValue fields come first, one slot per such tag in tag order, with "" for a tag
        /// the line does not hold.
        /// </summary>
        public enum TagType
        {
            ParameterString,
            TagSingleValue,
            Generator
        }

        public static string[] UseParserToSplitSimpleList(string line, bool removeEmpty)
        {
            return UseParserToSplitSimpleList(line, null, removeEmpty);
        }

        /// <summary>
        /// Fields are split on commas outside double quotes and trimmed; a key=value field is
        /// kept whole. Empty fields keep their place unless removeEmpty is set.
        /// </summary>
        public static string[] UseParserToSplitSimpleList(string line, Dictionary<string, TagType> tags, bool removeEmpty)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool inQuotes = false;
            foreach (char c in line)
            {
                if (c == '"')
                    inQuotes = !inQuotes;
                if (c == ',' && !inQuotes)
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString().Trim());
            if (removeEmpty)
                fields.RemoveAll(f => f.Length == 0);

            if (tags == null)
                return fields.ToArray();

            List<string> result = new List<string>();
            foreach (KeyValuePair<string, TagType> tag in tags)
            {
                if (tag.Value != TagType.TagSingleValue)
                    continue;
                int i = fields.FindIndex(f => f.StartsWith(tag.Key, StringComparison.OrdinalIgnoreCase));
                result.Add(i < 0 ? "" : fields[i]);
                if (i >= 0)
                    fields.RemoveAt(i);
            }
            result.AddRange(fields);
            return result.ToArray();
        }
    }
}
