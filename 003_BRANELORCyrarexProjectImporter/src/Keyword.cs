using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BRANELOR.Cyrarex.Core;
using BRANELOR.Cyrarex.Util;
using BRANELOR.Cyrarex.Util.IO;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// One keyword block from a keyword file: comment or blank lines that came before the keyword
    /// line, then the keyword line and its data lines.
    /// </summary>
    public class Keyword
    {
        protected string _name;            // necessary in base class for "HasName" below
        protected List<string> _preKeyword;   // for tacking on formerly-preceding comments
        protected List<string> _contents;     // list of string lines, first line is the title line

        public string Name
        {
            get {return _name;}
            private set {_name = value;}  // meant to be immutable, but Comment-Out function needs to mutate it
        }
        public bool PreventAutoCommentOut {get;set;}    // set by commented out keywords reports known to be needed (like SIGN OF STRSZ)

        public Keyword(string SingleLine)
            : this(SingleLine.AsEnumerable<string>())
        { }

        /// <summary>
        /// Lines before the first keyword-pattern match go to the pre-keyword list; the match and
        /// every later line go to the contents. If no line matches, Name stays null and contents
        /// stay empty.
        /// </summary>
        public Keyword(IEnumerable<string> KeywordContents)
        {
            bool BeforeKeyword = true;
            this._name = null;
            _preKeyword = new List<string>();
            _contents = new List<string>();

            foreach (string Line in KeywordContents)
            {
                // Any later line that also matches the keyword pattern replaces Name, so a block
                // should hold exactly one keyword line.
                if (KeywordFile.KeywordLinePattern.Match(Line).Success)
                {
                    BeforeKeyword = false;    // we've hit the keyword, note that we've found it and start storing the rest of the lines
                    _name = Line;
                }
                if (BeforeKeyword) _preKeyword.Add(Line);  // We check here so that keyword line is not itself stored as preKeyword
                else _contents.Add(Line);                // are out of prekeyword
            }
        }

        public void Write (StreamWriter Output)
        {
            foreach (string s in _preKeyword) Output.WriteLine(s);
            foreach (string s in _contents) Output.WriteLine(s);
        }

        public void DebugDump ()
        {
            foreach (String s in _preKeyword) ;

            foreach (String s in _contents) ;
        }

        /// <summary>
        /// Puts a reason line at the top of the contents, marks every uncommented content line with
        /// "C " and prefixes Name, so HasName no longer matches the old keyword name.
        /// </summary>
        public void CommentOut (string Reason)
        {
            if (Reason!=null && Reason.Length>0)
            {
                if (!KeywordFile.CommentLinePattern.Match(Reason).Success)
                    Reason = "C " + Reason;     // if they didn't include the C by itself, put it in
                _contents.Insert(0,Reason);
            }
            // Lines that already match the comment pattern are left alone, so calling this twice
            // adds no second "C " to them.
            for (int i=0; i<_contents.Count; i++)
                if (!KeywordFile.CommentLinePattern.Match(_contents[i]).Success)
                    _contents[i] = "C " + _contents[i];
            // Name always gets "C " added, even if the name was already commented out.
            _name = "C " + _name;
        }

        /// <summary>
        /// A bare name such as "RAO" is compared as "*RAO", and case is ignored. Throws if Name is
        /// null.
        /// </summary>
        public bool HasName (string KeywordName)
        {
            if (!KeywordFile.KeywordLinePattern.Match(KeywordName).Success)
                KeywordName = "*"+KeywordName;
            return Name.Equals(KeywordName, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A name that does not match the keyword pattern is ignored with no error. Otherwise line
        /// 0, the title line, is overwritten, so any options after the keyword on that line are
        /// lost.
        /// </summary>
        public void Rename (string NewName)
        {
            if (!KeywordFile.KeywordLinePattern.Match(NewName).Success)
                return;

            this._name = NewName;
            _contents[0] = NewName;
        }

        public bool IsSetDefined(string SetName)
        {
            foreach (string s in _contents)
            {
                Match m = KeywordFile.SetLinePattern.Match(s);
                if (m.Success)
                {
                    string aSetName = m.Groups["SetName"].Value;
                    if (aSetName.Equals(SetName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replace any occurences of set name OldName with NewName
        /// </summary>
        /// <param name="OldName"></param>
        /// <param name="NewName"></param>
        public void RenameSet(string OldName, string NewName)
        {
            // The count is taken once before the loop; this is sound only because lines are
            // replaced in place and none are added or removed.
            for (int i = _contents.Count, j=0; j < i; j++)
            {
                Match m = KeywordFile.SetLinePattern.Match(_contents[j]);
                if (m.Success)
                    _contents[j] = Regex.Replace(_contents[j], @"SET=[ \t]*" + Regex.Escape(OldName) + "$", p => "SET=" + NewName, RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// Each SET= line starts a new group, and the lines up to the next SET= line follow it.
        /// Lines before the first SET= line are in no group, so a keyword with no SET= lines gives
        /// an empty list.
        /// </summary>
        public List<List<string>> GetSetGroups ()
        {
            List<List<string>> List = new List<List<string>>();
            List<string> ThisGroup = null;
            foreach (string s in _contents)
            {
                Match m = KeywordFile.SetLinePattern.Match(s);
                if (m.Success)
                {
                    ThisGroup = new List<string>();
                    List.Add(ThisGroup);
                }
                if (ThisGroup != null)
                    ThisGroup.Add(s);
            }
            return List;
        }

        public void Append (List<string> thisGroup)
        {
            _contents.AddRange (thisGroup);
        }

        /// <summary>
        /// This changes Other: its title line is removed from its own contents before they are
        /// appended here.
        /// </summary>
        public void Append(Keyword Other)
        {
            List<string> otherContents = Other._contents;
            otherContents.RemoveAt(0);  // first line is the keyword, we don't need another
            _contents.AddRange(otherContents);
        }

        /// <summary>
        /// Add another data line into the content
        /// </summary>
        /// <param name="Line">raw line to add</param>
        public void Add(string Line)
        {
            _contents.Add(Line);
        }

        /// <summary>
        /// Remove a data line from the content
        /// </summary>
        /// <param name="p">0-based index of first content (non-keyword) line</param>
        public void RemoveLine(int p)
        {
            _contents.RemoveAt(p);
        }

        /// <summary>
        /// Clear out the contents, should only be used for rolling up duplicate keywords (like twin *INCIDENCE cards)
        /// </summary>
        public void ClearContent()
        {
            _contents.Clear();
        }

        public int LineCount()
        {
            return _contents.Count ();
        }

        public string GetLine(int lineNo)
        {
            return _contents[lineNo]; 
        }

        /// <summary>
        /// Returns the index of the next line that is neither blank nor a comment, or -1. The line
        /// at lineNo itself is never returned.
        /// </summary>
        public int NextContentLineAfter(int lineNo)
        {
            for (lineNo++; lineNo < _contents.Count; lineNo++)
            {
                string s = _contents[lineNo];
                if (!KeywordFile.WhitespaceLinePattern.Match(s).Success && !KeywordFile.CommentLinePattern.Match(s).Success)
                    return lineNo;
            }
            return -1;
        }

        public void SetLine(int p, string s)
        {
            _contents[p] = s;
        }

        internal void InsertLine(int location, string newLine)
        {
            _contents.Insert(location, newLine);
        }

        /// <summary>
        /// Starts after line 0, the title line. Only the first field in each data line that begins
        /// with fileTag is taken, with its quotes stripped.
        /// </summary>
        public List<string> ScanForAssociatedFiles(string fileTag)
        {
            List<string> files = new List<string>();

            int ll = NextContentLineAfter(0);
            Dictionary<string, DataLineParser.TagType> tags = new Dictionary<string, DataLineParser.TagType>();
            tags[fileTag] = DataLineParser.TagType.ParameterString;

            // ll > 0 holds because any line found comes after line 0. -1 ends the loop.
            for (; ll > 0; ll = NextContentLineAfter(ll))
            {
                string input = GetLine(ll);
                if (input.IndexOf(fileTag, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    string[] fields = DataLineParser.UseParserToSplitSimpleList(input, tags, false);
                    int l1 = fields.Count();
                    for (int l2 = 0; l2 < l1; l2++)
                    {
                        if (fields[l2].StartsWith(fileTag, StringComparison.OrdinalIgnoreCase))
                        {
                            string file = CommonOperations.StripQuotes(fields[l2].Substring(fileTag.Length), true);
                            files.Add(file);
                            break;
                        }
                    }
                }
            }

            return files;
        }
    }
}
