/*
 * Parses line-based keyword files into sections of keywords, moves keywords into the sections
 * their syntax allows, and offers lookup, removal and rewrite helpers over the result. Read cleans
 * each line, GetLineTypes classifies it, and GetGroupedLines attaches pending comment and blank
 * lines to the next header. Read then builds KeywordFileSection and Keyword objects and appends
 * them to Sections. Subclasses override ReadAndProcess and Process, normally calling Read and then
 * MoveKeywordsToCorrectSections with a dictionary from GetSyntaxList. Sections is the shared
 * mutable state that every helper walks, and SortSectionsV8Order, RemoveDuplicateKeywords and
 * AddRestart reshape it further.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

using BRANELOR.Cyrarex.Util;
using BRANELOR.Cyrarex.Core;
using BRANELOR.Cyrarex.Util.IO;
using BRANELOR.Cyrarex.Core.Utils;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    public class KeywordFile
    {
        /// <summary>
        /// Anchored header tests: a * line opens a keyword, and a $ line opens a section.
        /// </summary>
        public static Regex KeywordLinePattern = new Regex(@"^\*");
        public static Regex SectionLinePattern = new Regex(@"^\$");
        public static Regex WhitespaceLinePattern = new Regex(@"^\s*$");
        /// <summary>
        /// This matches any line that starts with c or C, which is why CleanLine indents entry
        /// lines such as curve= that also start with that letter.
        /// </summary>
        public static Regex CommentLinePattern = new Regex(@"^C", RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures the text after SET= up to the end of the line, provided it contains no comma.
        /// </summary>
        public static Regex SetLinePattern = new Regex(@"SET=(?<SetName>[^,]*)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// The index of a section name in this list is its sort rank in V8SectionComparer, and the
        /// list is filled once by the static constructor.
        /// </summary>
        private static List<string> _v8sectionSortOrder = new List<string>();

        /// <summary>
        /// CopyAssociatedFiles uses this to decide which directories count as sources and where
        /// copies go.
        /// </summary>
        private Importer _importer;

        public FileType FileType { get; set; }

        /// <summary>
        /// AddRestart builds the restart file name from this.
        /// </summary>
        public string Stub
        {
            get
            {
                return FileType.FileHelper.StubName;
            }
        }

        /// <summary>
        /// After Read, this holds sections in file order, and MoveKeywordsToCorrectSections appends
        /// any new sections at the end.
        /// </summary>
        public List<KeywordFileSection> Sections;

        static KeywordFile()
        {
            _v8sectionSortOrder.Add("$PREPROCESSOR");
            _v8sectionSortOrder.Add("$MODEL");
            _v8sectionSortOrder.Add("$LOAD CASE");
            _v8sectionSortOrder.Add("$DATABASE POSTPROCESSING");
            _v8sectionSortOrder.Add("$FREQUENCY POSTPROCESSING");
            _v8sectionSortOrder.Add("$MODES");
            _v8sectionSortOrder.Add("$MODES POSTPROCESSING");
            _v8sectionSortOrder.Add("$SUMMARY POSTPROCESSING");
            _v8sectionSortOrder.Add("$CLEAR");
            _v8sectionSortOrder.Add("$LIFETIME FATIGUE");
            _v8sectionSortOrder.Add("$LIFETIME CYCLE");
            _v8sectionSortOrder.Add("$LIFEFREQUENCY");
            _v8sectionSortOrder.Add("$HISTOGRAM");
        }

        public KeywordFile(FileType fileType, Importer importer)
        {
            Sections = new List<KeywordFileSection>();
            this.FileType = fileType;
            this._importer = importer;
        }


        /// <summary>
        /// Reads only the first file. Any exception is logged and becomes a false return.
        /// </summary>
        public virtual bool ReadAndProcess(IEnumerable<FileType> FileList)
        {
            bool success = false;
            try
            {
                LogManager.AddFormat("Processing file {0}", true, FileList.First().FileHelper.FullPath);
                string[] lines = File.ReadAllLines(FileList.First().FileHelper.FullPath);
                // Read appends to Sections without clearing it, so a second call would add a
                // second copy of the content.
                Read(lines);
                Process();
                success = true;
            }
            catch (Exception ex)
            {
                LogManager.Add(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// The default does nothing, and the subclasses shown regroup keywords here.
        /// </summary>
        public virtual void Process() { }

        #region Generic Read and Write functionality


        /// <summary>
        /// Trailing spaces, tabs and commas are trimmed. A line that does not start with a space,
        /// $, # or * gets a leading space so GetLineTypes treats it as an entry. The exception is a
        /// line starting with c or C that is not a curv, curve, combine, coupling or channel
        /// assignment, which stays unindented and is later typed as a comment. For example,
        /// "COUPLING=1,2," becomes " COUPLING=1,2", while "C note" is unchanged.
        /// </summary>
        private string CleanLine(string line)
        {
            string rt = line.TrimEnd(new char[] { ' ', '\t', ',' });
            if (rt.Length < 1)
                return rt;
            string startChars = " $#*";
            if (startChars.IndexOf(rt[0]) < 0)
            {
                if (rt[0] == 'c' || rt[0] == 'C')
                {
                    // see if this is a comment or a multi-line keyword (curve?, coupling, etc)

                    Regex multiLineKeywordPattern = new Regex(@"^((curve?)|combine|coupling|channel)\s*=.*$", RegexOptions.IgnoreCase);
                    if (multiLineKeywordPattern.IsMatch(rt))
                        rt = " " + rt;
                }
                else
                    rt = " " + rt;
            }
            return rt;
        }

        /// <summary>
        /// The steps must run in this order because grouping depends on the indentation that
        /// CleanLine adds.
        /// </summary>
        protected void Read(IEnumerable<string> InputLines)
        {
            // Clean trailing white space off the lines, and add leading space if needed
            List<string> cleanedLines = new List<string>();
            foreach (string s in InputLines)
                cleanedLines.Add(CleanLine(s));

            // Get grouped lines
            List<LineGroup> lineGroups = GetGroupedLines(cleanedLines);

            // Create a KeywordFile from the grouped lines           
            KeywordFileSection sect = null;

            foreach (LineGroup lineGroup in lineGroups)
            {
                if (lineGroup.Type == GroupType.section)
                {
                    sect = new KeywordFileSection(lineGroup.Lines);
                    Sections.Add(sect);
                }
                else // keyword
                {
                    // A keyword that appears before any $ line goes into a section built without a
                    // name line. MoveKeywordsToCorrectSections then treats that section as
                    // unrecognized when its Name is empty.
                    if (sect == null)
                    {
                        sect = new KeywordFileSection();
                        Sections.Add(sect);
                    }
                    Keyword kw = new Keyword(lineGroup.Lines);
                    sect.Keywords.Add(kw);
                }
            }
        }

        private enum GroupType
        {
            section,
            keyword,
            unknown,
        }

        /// <summary>
        /// TypeLine keeps the header line, and Lines holds any pending comments, then the header,
        /// then the lines that follow it.
        /// </summary>
        private class LineGroup
        {
            public GroupType Type = GroupType.unknown;
            public string TypeLine;
            public List<string> Lines;

            public LineGroup()
            {
                Lines = new List<string>();
            }
        }

        public void Write(StreamWriter Output)
        {
            foreach (KeywordFileSection s in Sections)
                s.Write(Output);
        }

        public void DebugDump()
        {
            foreach (KeywordFileSection s in Sections)
                s.DebugDump();
        }

        /// <summary>
        /// Comment and blank lines are buffered and placed before the next line of any type, so
        /// they stay in position relative to that line. Entry and undetermined lines join the
        /// latest group. For example, "C note", "*NODE" and " 1, 0, 0" form one keyword group
        /// holding all three lines.
        /// </summary>
        private static List<LineGroup> GetGroupedLines(IEnumerable<string> FileLines)
        {
            List<TypedLine> typedLines = GetLineTypes(FileLines);
            List<LineGroup> lineGroups = new List<LineGroup>();
            LineGroup lastGroup = null;
            List<string> commentsAndWhiteSpaces = new List<string>();
            foreach (TypedLine tl in typedLines)
            {
                switch (tl.Type)
                {
                    case LineType.comment:
                    case LineType.whitespace:
                        commentsAndWhiteSpaces.Add(tl.Line);
                        break;
                    case LineType.section:
                        lastGroup = new LineGroup();
                        lastGroup.Type = GroupType.section;
                        lastGroup.TypeLine = tl.Line;
                        lineGroups.Add(lastGroup);
                        if (commentsAndWhiteSpaces.Count > 0)
                        {
                            // put comments and white space lines just above the section line
                            lastGroup.Lines.AddRange(commentsAndWhiteSpaces);
                            commentsAndWhiteSpaces.Clear();
                        }
                        lastGroup.Lines.Add(tl.Line);
                        break;
                    case LineType.keyword:
                        lastGroup = new LineGroup();
                        lastGroup.Type = GroupType.keyword;
                        lastGroup.TypeLine = tl.Line;
                        lineGroups.Add(lastGroup);
                        if (commentsAndWhiteSpaces.Count > 0)
                        {
                            // put comments and white space lines just above the keyword line
                            lastGroup.Lines.AddRange(commentsAndWhiteSpaces);
                            commentsAndWhiteSpaces.Clear();
                        }
                        lastGroup.Lines.Add(tl.Line);
                        break;
                    default:
                        if (lastGroup == null)
                        {
                            lastGroup = new LineGroup();
                            lastGroup.Type = GroupType.unknown;
                        }
                        if (commentsAndWhiteSpaces.Count > 0)
                        {
                            // put comments and white space lines just above this line
                            lastGroup.Lines.AddRange(commentsAndWhiteSpaces);
                            commentsAndWhiteSpaces.Clear();
                        }
                        lastGroup.Lines.Add(tl.Line);
                        break;
                }
            }

            return lineGroups;
        }

        /// <summary>
        /// The order of the checks matters. Blank lines are tested first, then comments, so a line
        /// starting with C is a comment even inside a keyword. After a * line, other lines are
        /// entries until the next $ line, and before the first keyword they are undetermined.
        /// </summary>
        private static List<TypedLine> GetLineTypes(IEnumerable<string> FileLines)
        {
            List<TypedLine> rt = new List<TypedLine>();
            bool isInKeyword = false;

            foreach (string l in FileLines)
            {
                if (WhitespaceLinePattern.Match(l).Success)
                    rt.Add(new TypedLine(l, LineType.whitespace));
                else if (CommentLinePattern.Match(l).Success)
                    rt.Add(new TypedLine(l, LineType.comment));
                else if (SectionLinePattern.Match(l).Success)
                {
                    rt.Add(new TypedLine(l, LineType.section));
                    isInKeyword = false;
                }
                else if (KeywordLinePattern.Match(l).Success)
                {
                    rt.Add(new TypedLine(l, LineType.keyword));
                    isInKeyword = true;
                }
                else if (isInKeyword)
                    rt.Add(new TypedLine(l, LineType.entries));
                else
                    rt.Add(new TypedLine(l, LineType.undetermined));
            }
            return rt;
        }

        #endregion

        #region SectionProcessing

        /// <summary>
        /// The lookup is delegated to the shared keyword template set, and the result may be null,
        /// as GetSyntaxList allows.
        /// </summary>
        public static KeywordFileSectionSyntax GetSectionSyntax(string sectionName)
        {
            return KeywordTemplateInfo.KeywordTemplates.FindKeywordFileSectionSyntax(sectionName);  
        }

        public List<Keyword> FindKeywords(string KeywordName)
        {
            return FindKeywords(KeywordName, null);
        }

        /// <summary>
        /// A null SectionName searches every section. Results follow section order, and every
        /// section that answers to the name is searched, not just the first.
        /// </summary>
        public List<Keyword> FindKeywords(string KeywordName, string SectionName)
        {
            List<Keyword> rt = new List<Keyword>();
            foreach (KeywordFileSection sect in Sections)
            {
                if (SectionName == null || sect.HasName(SectionName))
                {
                    List<Keyword> sectionResult = sect.FindKeywords(KeywordName);
                    rt.AddRange(sectionResult);
                }
            }
            return rt;
        }

        /// <summary>
        /// Only the first section that answers to the name is returned, or null if none does.
        /// </summary>
        public KeywordFileSection FindSection(string SectionName)
        {
            foreach (KeywordFileSection s in Sections)
            {
                if (s.HasName(SectionName))
                    return s;
            }
            return null;
        }

        public bool RemoveKeyword(Keyword keyword)
        {
            return RemoveKeyword(keyword, null);
        }

        /// <summary>
        /// The search stops at the first section whose Remove reports success, so at most one
        /// occurrence is removed.
        /// </summary>
        public bool RemoveKeyword(Keyword keyword, string SectionName)
        {
            foreach (KeywordFileSection sect in Sections)
            {
                if (SectionName == null || sect.HasName(SectionName))
                {
                    if (sect.Remove(keyword))
                        return true;
                }
            }
            return false;
        }

        #endregion

        #region KeywordFileSectionManagement

        /// <summary>
        /// Returns the first key, in the dictionary's enumeration order, whose syntax knows the
        /// keyword, or null if no syntax does.
        /// </summary>
        private string FindAppropriateSectionName(string KeywordName, Dictionary<string, KeywordFileSectionSyntax> Syntaxes)
        {
            // Find the first section where this keyword might fit.  This search is done in a specific order
            foreach (string SectionName in Syntaxes.Keys)
            {
                KeywordFileSectionSyntax syn = Syntaxes[SectionName];
                KeywordSyntax ks = syn.FindKeywordSyntax(KeywordName);
                if (ks != null)
                    return SectionName;
            }
            return null;
        }

        /// <summary>
        /// Gives false when the section is absent from the dictionary, its syntax is null, or the
        /// syntax does not know the keyword.
        /// </summary>
        private bool KeywordBelongsInSection(string KeywordName, string SectionName, Dictionary<string, KeywordFileSectionSyntax> Syntaxes)
        {
            // returns true if this Keyword belongs in the given section

            if (!Syntaxes.ContainsKey(SectionName))
                return false;
            KeywordFileSectionSyntax syn = Syntaxes[SectionName];
            if (syn == null)
                return false;
            KeywordSyntax ks = syn.FindKeywordSyntax(KeywordName);
            if (ks == null)
                return false;
            return true;
        }

        /// <summary>
        /// Each keyword that its section's syntax does not accept is moved to the first section
        /// whose syntax knows it, creating that section at the end if needed. A keyword that no
        /// syntax knows is commented out where it stands. For example, if a keyword sits under a
        /// $FOO section that is not in Syntaxes, and the $CLEAR syntax lists it, it moves into a
        /// $CLEAR section.
        /// </summary>
        protected void MoveKeywordsToCorrectSections(Dictionary<string, KeywordFileSectionSyntax> Syntaxes)
        {
            List<KeywordFileSection> toRemove = new List<KeywordFileSection>();

            // nSect grows when a section is appended, so the outer loop also visits new sections.
            // Keywords moved into a new section are accepted there and stay put.
            int nSect = Sections.Count;

            for (int s1 = 0; s1 < nSect; s1++)
            {
                KeywordFileSection sect = Sections[s1];
                int numKeyword = sect.Keywords.Count;
                // For sections that aren't recognized (section.Name==null), comment out each keyword and the section name.
                bool unknownSect = sect.Name == null || sect.Name.Length < 1;

                for (int k1 = 0; k1 < numKeyword; k1++)
                {
                    Keyword ks = sect.Keywords[k1];

                    bool belongsInSection = !unknownSect && KeywordBelongsInSection(ks.Name, sect.Name, Syntaxes);
                    if (!belongsInSection)
                    {
                        // This keyword should be in a different section, figure out which section it belongs in.
                        string appropriateSectionName = FindAppropriateSectionName(ks.Name, Syntaxes);
                        if (appropriateSectionName == null)
                        {
                            // Don't know where the keyword belongs,
                            // comment it out and leave it in the parent section
                            if (!ks.PreventAutoCommentOut)
                                ks.CommentOut(@"Unsupported Keyword");
                        }
                        else
                        {
                            // Move the keyword to its new section
                            KeywordFileSection newSect = FindSection(appropriateSectionName);
                            if (newSect == null)
                            {
                                // Create the new section
                                newSect = new KeywordFileSection(appropriateSectionName);
                                Sections.Add(newSect);
                                nSect++;
                            }
                            MoveKeyword(ks, sect, newSect);
                            numKeyword--;
                            // k1 and numKeyword both drop by one, so the next pass reads the same
                            // index again, where the keyword after the moved one now sits.
                            k1--;
                        }
                    } // KeywordBelongsInSection
                } // Keyword in section
                // After the keyword loop, an unrecognized section is commented out if anything is
                // left in it, and dropped if it is empty. A recognized empty section is dropped. A
                // recognized section holding only comments is kept but reduced to its non-keyword
                // content.
                if (unknownSect)
                {
                    if (sect.HasContent())
                    {
                        // Found a keyword or content in a section that was not recognized.
                        //  Comment the whole section out
                        sect.CommentOut(@"Unsupported Content");
                    }
                    else
                    {
                        // The unrecognized section is empty, so it's ok to remove it.
                        toRemove.Add(sect);
                    }
                }
                else if (!sect.HasContent())
                {
                    LogManager.Add(@"Removing empty " + sect.Name + " section.");

                    // This section is empty, remove it.
                    toRemove.Add(sect);
                }
                else if (sect.Keywords.Count() < 1)
                {
                    LogManager.Add(@"Removing empty " + sect.Name + " section (leaving comments).");

                    // This section has no keywords, but it does have comments,
                    // leave the comments but remove any fake content that the file parser may have stuck in there 
                    sect.ReduceToNonKeywordContentOnly();
                }
            }

            // Remove any sections that we have determined to be invalid.
            Sections.RemoveAll(p => toRemove.Contains(p));
        }

        /// <summary>
        /// The keyword is detached from its old section before it is added to the new one, so it is
        /// never listed in both.
        /// </summary>
        private void MoveKeyword(Keyword KeywordToMove, KeywordFileSection FromSection, KeywordFileSection ToSection)
        {
            FromSection.Remove(KeywordToMove);
            ToSection.Add(KeywordToMove);
        }
        #endregion

        #region V7-to-V8 processing

        public delegate void KeywordMethod(Keyword kw);

        public int FindAndProcessKeywords(string keywordName, KeywordMethod processor)
        {
            return FindAndProcessKeywords(keywordName, null, processor);
        }

        /// <summary>
        /// The processor runs on every match, and a single log line is written only when at least
        /// one keyword matched. The count of matches is returned.
        /// </summary>
        public int FindAndProcessKeywords(string keywordName, string sectionName, KeywordMethod processor)
        {
            List<Keyword> kws = FindKeywords(keywordName, sectionName);
            int count = 0;
            if (kws != null)
            {
                count = kws.Count;
                kws.ForEach((kw) => { processor(kw); });
                if (count > 0)
                {
                    if (sectionName != null && sectionName.Length>0)
                        LogManager.AddFormat("Converted {0} in section {1} to Cyrarex Version 8 format.", false, keywordName, sectionName);
                    else
                        LogManager.AddFormat("Converted {0} to Cyrarex Version 8 format.", false, keywordName);
                }
            }
            return count;
        }

        protected void ScanForAssociatedFiles(string keywordName, string fileTag,
            List<string> assocFiles)
        {
            ScanForAssociatedFiles(keywordName, null, fileTag, assocFiles);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null keyword name, a null or empty tag, or a null
        /// list. A null sectionName means every section. Found names are appended to the caller's
        /// list without removing duplicates.
        /// </summary>
        protected void ScanForAssociatedFiles(string keywordName, string sectionName, string fileTag, 
            List<string> assocFiles)
        {
            if (keywordName == null || fileTag == null || fileTag.Length < 1 || assocFiles == null)
                throw new ArgumentNullException();

            List<Keyword> keywords = FindKeywords(keywordName, sectionName);
            foreach (Keyword kw in keywords)
            {
                List<string> assoc = kw.ScanForAssociatedFiles(fileTag);
                assocFiles.AddRange(assoc);
            }
        }
        /// <summary>
        /// Rooted paths are skipped. A relative path is resolved against this file's directory and
        /// copied only when the importer reports it lies in one of its source directories.
        /// </summary>
        protected void CopyAssociatedFiles(List<string> associatedFiles)
        {
            // Copy files that were referenced in the keywords (like $include files, user-defined wires, nodes, etc) to the V8 directory (if they are in the V7 directory).

            foreach (string AssociatedFile in associatedFiles)
            {
                string assoc = CommonOperations.StripQuotes(AssociatedFile, true);
                if (!Path.IsPathRooted(assoc))
                {
                    // Find the source full path.
                    string sourceFilePath = Path.Combine(FileType.FileHelper.Directory, assoc);

                    // If the parent file is in the V7 directory, then try to copy the file to V8
                    bool isV7Dir = _importer.IsInV7Directories(sourceFilePath);
                    if (isV7Dir)
                    {
                        // A missing source file gives a warning message and a log line, and the
                        // loop moves on to the next file.
                        if (!System.IO.File.Exists(sourceFilePath))
                        {
                            string msg = string.Format("The file \"{0}\" referenced in \"{1}\" could not be found to copy to the Version 8 folder.", sourceFilePath, FileType.FileHelper.FullPath);
                            MessageManager.Add(MessageLevel.Warning, msg);
                            LogManager.Add(msg);
                        }
                        else
                        {
                            // For example, sub\a.inc next to this file in directory D resolves to
                            // D\sub\a.inc. The copy goes to the directory that V8DirFromV7Dir
                            // returns for "D\sub\", with the name a.inc.
                            string v7dir = Path.GetDirectoryName(sourceFilePath) + @"\";
                            string v8dir = _importer.V8DirFromV7Dir(v7dir);
                            string destFilePath = v8dir + Path.GetFileName(sourceFilePath);

                            // An existing destination file is left untouched. A failed copy is
                            // reported as an error, and the remaining files are still processed.
                            if (!System.IO.File.Exists(destFilePath))
                            {
                                try
                                {
                                    System.IO.File.Copy(sourceFilePath, destFilePath);

                                    string msg = string.Format("Copied the file \"{0}\" to \"{1}\".", sourceFilePath, destFilePath);
                                    LogManager.Add(msg);
                                }
                                catch
                                {
                                    string msg = string.Format("There was an error copying the file \"{0}\" to \"{1}\".", sourceFilePath, destFilePath);
                                    MessageManager.Add(MessageLevel.Error, msg);
                                    LogManager.Add(msg);
                                }
                            }
                        }
                    }
                }
            }
        }

        static KeywordFileSectionSyntax GetStandardSectionSyntax(string SectionName)
        {
            return GetSectionSyntax(SectionName);
        }

        /// <summary>
        /// Keys are added in argument order. A name whose syntax lookup returns null is left out,
        /// and a repeated name keeps its last lookup, so the result may hold fewer entries than
        /// were requested.
        /// </summary>
        protected static Dictionary<string, KeywordFileSectionSyntax> GetSyntaxList(params string[] Sections)
        {
            // Create a Dictionary of section, name
            Dictionary<string, KeywordFileSectionSyntax> rt = new Dictionary<string, KeywordFileSectionSyntax>();

            foreach (string section in Sections)
            {
                KeywordFileSectionSyntax syn = GetStandardSectionSyntax(section);
                if (syn != null)
                    rt[section] = syn;
            }

            return rt;
        }

        /// <summary>
        /// Reads an embedded resource by its manifest name and returns null when there is no such
        /// resource. Otherwise the XML is deserialized as a KeywordFileSectionSyntax, and malformed
        /// content makes Deserialize throw.
        /// </summary>
        protected static KeywordFileSectionSyntax LoadLocalSyntax(string Location)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            using (Stream stream = assembly.GetManifestResourceStream(Location))
            {
                if (stream == null)
                    return null;
                using (XmlReader schemaReader = XmlReader.Create(stream))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(KeywordFileSectionSyntax));
                    return (KeywordFileSectionSyntax)serializer.Deserialize(schemaReader);
                }
            }
        }

        #endregion


        #region Section management
        public void SortSectionsV8Order()
        {
            // List.Sort is not stable, so sections of equal rank, such as two unknown sections,
            // may change their relative order.
            Sections.Sort(V8SectionComparer);
        }
        /// <summary>
        /// Sections are ranked by their index in _v8sectionSortOrder, and unknown names, at index
        /// -1, go after every known one. For example, $MODEL (1) against $HISTOGRAM (12) gives -1,
        /// so $MODEL comes first. Two unknown names, or two sections with the same name, compare as
        /// equal.
        /// </summary>
        private static int V8SectionComparer(KeywordFileSection Fts1, KeywordFileSection Fts2)
        {
            int rank1 = _v8sectionSortOrder.IndexOf(Fts1.Name);
            int rank2 = _v8sectionSortOrder.IndexOf(Fts2.Name);

            if (rank1 == rank2)
                return 0;
            if (rank1 == -1)  // unknown sections go last
                return 1;
            if (rank2 == -1)
                return -1;
            if (rank1 >= rank2)
                return 1;
            return -1;
        }

        /// <summary>
        /// Duplicates are merged only within a section, because uniqueKeys is cleared per section.
        /// Each later keyword with an already-seen Name gives its lines that do not start with that
        /// Name to the first keyword, then is removed. For example, a second keyword holding a
        /// header and " 5" adds " 5" to the first one.
        /// </summary>
        internal void RemoveDuplicateKeywords()
        {
            Dictionary<string, Keyword> uniqueKeys = new Dictionary<string, Keyword>();
            List<Keyword> removeKeys = new List<Keyword>();
            int j;

            foreach (KeywordFileSection curSec in Sections)
            {
                foreach (Keyword curKey in curSec.Keywords)
                {
                    if (uniqueKeys.Keys.Contains(curKey.Name))
                    {
                        for (j = 0; j < curKey.LineCount(); j++)
                        {
                            if (!curKey.GetLine(j).StartsWith(curKey.Name))
                                uniqueKeys[curKey.Name].Add(curKey.GetLine(j));
                        }

                        removeKeys.Add(curKey);
                    }
                    else
                        uniqueKeys.Add(curKey.Name, curKey);
                }

                // Removal waits until the section's keywords have been enumerated, since changing
                // Keywords inside that foreach would throw.
                foreach(Keyword removeKey in removeKeys)
                    curSec.Keywords.Remove(removeKey);

                uniqueKeys.Clear();
                removeKeys.Clear();
            }
        }

        /// <summary>
        /// Reports true as soon as any section contains a RESTART keyword.
        /// </summary>
        internal bool HasRestart()
        {
            bool rst = false;

            foreach (KeywordFileSection curSec in Sections)
            {
                List<Keyword> kList = curSec.FindKeywords("RESTART");

                if (kList != null && kList.Count > 0)
                {
                    rst = true;
                    break;
                }
            }

            return rst;
        }

        internal virtual void AddRestart()
        {
            AddRestart("");
        }

        /// <summary>
        /// Nothing is added when there are no sections or a RESTART keyword already exists
        /// anywhere. Otherwise the keyword is appended to the first section's keywords. For
        /// example, stub run1 with additional _b gives " LAST=run1_b.keyx".
        /// </summary>
        internal virtual void AddRestart(string additional)
        {
            if (Sections.Count > 0 && !HasRestart())
            {
                Keyword kw = new Keyword(@"*RESTART");
                kw.Add(@" LAST=" + Stub + additional + ".keyx");
                Sections[0].Keywords.Add(kw);
                LogManager.Add(@"Adding *RESTART");
            }
        }



        #endregion
    }
}
