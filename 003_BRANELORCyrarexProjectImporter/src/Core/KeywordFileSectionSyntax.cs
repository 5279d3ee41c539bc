using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BRANELOR.Cyrarex.Core
{
    /// <summary>
    /// The keywords one $-section of a keyword file accepts, as read by XmlSerializer.
    /// </summary>
    public class KeywordFileSectionSyntax
    {
        [XmlAttribute]
        public string Name;

        [XmlElement("Keyword")]
        public List<KeywordSyntax> Keywords = new List<KeywordSyntax>();

        /// <summary>
        /// A bare name such as "RAO" is compared as "*RAO", and case and surrounding spaces are
        /// ignored. Returns null when the keyword is not in this section.
        /// </summary>
        public KeywordSyntax FindKeywordSyntax(string keywordName)
        {
            if (keywordName == null)
                return null;
            string name = keywordName.Trim();
            if (!name.StartsWith("*"))
                name = "*" + name;
            return Keywords.Find(k => name.Equals(k.Name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
