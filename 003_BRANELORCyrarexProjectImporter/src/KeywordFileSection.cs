using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BRANELOR.Cyrarex.Core;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// One $-section of a keyword file: the section header and the lines before its first keyword,
    /// then its keywords.
    /// </summary>
    public class KeywordFileSection
    {
        public string Name;
        public List<string> NonKeywordContent;  // includes the section name at the top of this, in the first position
        public List<Keyword> Keywords;

        public KeywordFileSection ()
        {
            Name = null;
            NonKeywordContent = new List<string>();
            Keywords = new List<Keyword>();
        }

        public KeywordFileSection(string SingleLine)
        {
            Name = SingleLine;
            NonKeywordContent = new List<string>();
            NonKeywordContent.Add(SingleLine);
            Keywords = new List<Keyword>();
        }

        /// <summary>
        /// The list is used as it is, not copied. If no line matches the section pattern, Name is
        /// null and HasName returns false.
        /// </summary>
        public KeywordFileSection (List<string> Content)
        {
            Name = Content.Find (p => KeywordFile.SectionLinePattern.Match(p).Success);  // should be first line, no real need for find...
            NonKeywordContent = Content;
            Keywords = new List<Keyword>();
        }

        public void Write (StreamWriter Output)
        {
            if (!HasContent())
                return;     // don't write out empty sections - this can happen after we break up keywords into new sections/subsections

            foreach (string s in NonKeywordContent) Output.WriteLine(s);
            foreach (Keyword k in Keywords) k.Write(Output);
        }

        public void DebugDump ()
        {
            if (!HasContent())
                return;     // don't write out empty sections - this can happen after we break up keywords into new sections/subsections

            foreach (String s in NonKeywordContent) ;
            foreach (Keyword k in Keywords) k.DebugDump();
        }

        /// <summary>
        /// A bare name is compared with "$" put in front, and case is ignored. A null or empty Name
        /// never matches, so a section reduced by ReduceToNonKeywordContentOnly can no longer be
        /// found by name.
        /// </summary>
        public bool HasName (String SectionName)
        {
            if (Name==null || Name.Length<1)
                return false;
            if (!KeywordFile.SectionLinePattern.Match(SectionName).Success)
                SectionName = "$" + SectionName;
            return Name.Equals(SectionName, StringComparison.OrdinalIgnoreCase);
        }

        public List<Keyword> FindKeywords(string KeywordName)
        {
            List<Keyword> List = new List<Keyword>();
            foreach (Keyword kw in Keywords)
            {
                if (kw.HasName(KeywordName))
                    List.Add(kw);
            }
            return List;
        }

        public bool Remove(Keyword Keyword)
        {
            if (Keywords.Contains(Keyword))
            {
                Keywords.Remove(Keyword);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add keyword to this section, assumes this is the section it correctly belongs to
        /// </summary>
        /// <param name="Keyword">Keyword to add</param>
        public void Add(Keyword Keyword)
        {
            Keywords.Add(Keyword);
        }

        /// <summary>
        /// A named section's header is not counted, so a section with only its header counts as
        /// empty and Write leaves it out. A section reduced by ReduceToNonKeywordContentOnly has no
        /// header left, and each of its lines counts.
        /// </summary>
        public bool HasContent ()
        {
            if (NonKeywordContent.Count > (string.IsNullOrEmpty(Name) ? 0 : 1) || Keywords.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Convert this section to nothing but non-keyword content - name and other lines (preKeyword content), no keywords
        /// make sure it has preChewed non-keyword content to move before calling, that's the section name among other things
        /// </summary>
        internal void ReduceToNonKeywordContentOnly()
        {
            Keywords.Clear();

            //Remove all non-keyword occurrences of section name
            NonKeywordContent.RemoveAll(p => (p.Equals(this.Name)));

            //Clear the section name value
            this.Name = "";
        }

        /// <summary>
        /// Comments out the header lines and every keyword not marked PreventAutoCommentOut. The
        /// keywords get no reason line of their own, because null is passed.
        /// </summary>
        public void CommentOut(string Reason)
        {
            if (Reason != null && Reason.Length > 0)
            {
                if (!KeywordFile.CommentLinePattern.Match(Reason).Success)
                    Reason = "C " + Reason;     // if they didn't include the C by itself, put it in
                NonKeywordContent.Insert(0, Reason);
            }
            for (int i = 0; i < NonKeywordContent.Count; i++)
                if (!KeywordFile.CommentLinePattern.Match(NonKeywordContent[i]).Success)
                    NonKeywordContent[i] = "C " + NonKeywordContent[i];
            foreach (Keyword kw in Keywords)
                if (!kw.PreventAutoCommentOut)
                    kw.CommentOut(null);
        }
    }
}
