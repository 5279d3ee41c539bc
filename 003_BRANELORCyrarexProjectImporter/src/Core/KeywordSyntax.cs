using System.Xml.Serialization;

namespace BRANELOR.Cyrarex.Core
{
    /// <summary>
    /// One keyword that a keyword-file section accepts, named with its leading '*'.
    /// </summary>
    public class KeywordSyntax
    {
        [XmlAttribute]
        public string Name;
    }
}
