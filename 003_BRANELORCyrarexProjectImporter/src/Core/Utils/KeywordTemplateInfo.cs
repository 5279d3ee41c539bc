using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace BRANELOR.Cyrarex.Core.Utils
{
    /// <summary>
    /// The Version 8 keyword-file sections and the keywords each one accepts, read once from the
    /// embedded KeywordTemplates.xml.
    /// </summary>
    [XmlRoot("KeywordTemplates")]
    public class KeywordTemplateInfo
    {
        private static KeywordTemplateInfo _keywordTemplates;

        [XmlElement("KeywordFileSectionSyntax")]
        public List<KeywordFileSectionSyntax> Sections = new List<KeywordFileSectionSyntax>();

        public static KeywordTemplateInfo KeywordTemplates
        {
            get
            {
                if (_keywordTemplates == null)
                {
                    Assembly assembly = typeof(KeywordTemplateInfo).Assembly;
                    using (XmlReader reader = XmlReader.Create(assembly.GetManifestResourceStream("BRANELOR.Cyrarex.Core.Utils.KeywordTemplates.xml")))
                        _keywordTemplates = (KeywordTemplateInfo)new XmlSerializer(typeof(KeywordTemplateInfo)).Deserialize(reader);
                }
                return _keywordTemplates;
            }
        }

        /// <summary>
        /// Returns null for a section name that is not known.
        /// </summary>
        public KeywordFileSectionSyntax FindKeywordFileSectionSyntax(string sectionName)
        {
            return Sections.Find(s => s.Name.Equals(sectionName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
