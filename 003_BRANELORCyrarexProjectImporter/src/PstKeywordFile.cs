/*
 * Converts a postprocessing keyword file to the version 8 form in a single run of Process. The
 * domain is read first from the *ANALYSIS TYPE keyword. It decides whether *STATISTICS is
 * rewritten and which one-section syntax table the base class uses to move keywords. Most steps
 * fetch keywords by name, edit their line lists in place through Keyword's index methods, and log
 * a summary line when something changed. ProcessAxesKeywords fills _vectorNames with the axis
 * names it turns into vectors, and the *TIMETRACE step reads that list later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BRANELOR.Cyrarex.Util.IO;
using BRANELOR.Cyrarex.Core;
using BRANELOR.Cyrarex.Util;


namespace BRANELOR.Cyrarex.ProjectImporter
{
    public class PstKeywordFile : KeywordFile
    {
        // keyword syntax overrides
        private static Dictionary<string, KeywordFileSectionSyntax> _tdSyntax = GetSyntaxList(new string[] { "$DATABASE POSTPROCESSING" });
        /// <summary>
        /// Both tables are static, so each is built once from GetSyntaxList for its single section
        /// name and shared by every instance.
        /// </summary>
        private static Dictionary<string, KeywordFileSectionSyntax> _fdSyntax = GetSyntaxList(new string[] { "$FREQUENCY POSTPROCESSING" });

        /// <summary>
        /// Upper-cased names of the axes that ProcessAxesKeywords converted to vectors.
        /// ProcessTimetraceAxisAngle checks against this list to choose the vector form. The shown
        /// code only adds to it.
        /// </summary>
        private List<string> _vectorNames;

        public PstKeywordFile(FileType fileType, Importer importer)
            : base(fileType, importer)
        {
            _vectorNames = new List<string>();
        }

        public override void Process()
        {
            // Read before any keyword is renamed or moved, so the check sees the file as it was
            // imported.
            bool IsFrequency = IsFrequencyDomain();

            UpdateFigures();
            FindAndProcessKeywords("*SNAPSHOT", RemoveStructureType);
            FindAndProcessKeywords("*ENVELOPE", RemoveStructureType);
            // Time-domain files only. In a frequency-domain file, *STATISTICS is changed only by
            // the UNITS= removal below.
            if (!IsFrequency)
                FindAndProcessKeywords("*STATISTICS", UpdateStatisticsKeyword);
            FindAndProcessKeywords("*SPECTRUM", UpdateSpectrumKeyword);
            UpdateRAOKeywords();
            RemoveObsoleteKeywords();
            // Must run before UpdateTimetraceKeyword, which relies on the _vectorNames this step
            // fills.
            ProcessAxesKeywords();
            AddRestart();

            if (IsFrequency)
                MoveKeywordsToCorrectSections(_fdSyntax);
            else
                MoveKeywordsToCorrectSections(_tdSyntax);

            // These two steps look keywords up together with a section name, so they run after
            // MoveKeywordsToCorrectSections.
            RemoveFDUnitsCard();

            UpdateTimetraceKeyword();
        }

        /// <summary>
        /// Only the first *ANALYSIS TYPE keyword counts, and only its first line after the title
        /// that is neither blank nor a comment. The file is frequency domain when that line
        /// contains FREQUENCY in any case. In every other case it is time domain, including when
        /// the keyword is missing or has only its title.
        /// </summary>
        private bool IsFrequencyDomain()
        {
            List<Keyword> kws = FindKeywords("*ANALYSIS TYPE");
            if (kws.Count < 1)
                return false;

            Keyword kw = kws[0];
            if (kw.LineCount() <= 1)
                return false;
            int LineNo = kw.NextContentLineAfter(0);
            if (LineNo==-1)
                return false;

            string input = kw.GetLine(LineNo);
            if (input.ToUpper().Contains("FREQUENCY"))
                return true;
            return false;
        }

        private void UpdateFigures()
        {
            Regex regex = new Regex(@"^.*fig\s*=.*$", RegexOptions.IgnoreCase);
            bool Updated = false;

            int ii;
            string[] vals;
            string title, fig, other;

            foreach (KeywordFileSection s in Sections)
            {
                foreach (Keyword kw in s.Keywords)
                {
                    for (ii = 0; ii < kw.LineCount(); ii++)
                    {
                        if (regex.IsMatch(kw.GetLine(ii)))
                        {
                            vals = DataLineParser.UseParserToSplitSimpleList(kw.GetLine(ii), false);
                            title = "";
                            fig = "";
                            other = "";
                            // A field starting with title gives its value after the first = to
                            // other. A field starting with fig gives its value to fig. Every other
                            // field is added to title after a space. Example: if the parser splits
                            // a line into FIG=2, TITLE=Roll and X, the result is fig 2, other Roll
                            // and title " X".
                            foreach (string val in vals)
                            {
                                if (val.Trim().StartsWith("title", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    other = ExtractValue(val);
                                }
                                else if (val.Trim().StartsWith("fig", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    fig = ExtractValue(val);
                                }
                                else
                                {
                                    title = title + " " + val;
                                }
                            }
                            if (title.Trim().Length == 0 && fig.Trim().Length == 0 && other.Trim().Length == 0)
                            {
                                // A line with no usable field is dropped. ii-- makes the loop look
                                // again at the index that the next line moved into.
                                kw.RemoveLine(ii);
                                ii--;
                            }
                            else
                            {
                                // Continuing the example, the line becomes " TITLE=Figure 2: Roll,
                                // X". The colon appears only when both fig and other are set, and
                                // the comma only when leftover fields exist.
                                title = String.Format(" TITLE={0}{1}{2}{3}{4}",
                                    fig.Length > 0 ? "Figure " + fig : "", fig.Length > 0 && other.Length > 0 ? ": " : "",
                                    other, title.Length > 0 ? "," : "", title);
                                kw.SetLine(ii, title);
                                Updated = true;
                            }
                        }
                    }
                }
            }
            if (Updated)
                LogManager.Add("FIG= converted to Cyrarex Version 8 TITLE= format");
        }

        /// <summary>
        /// Returns everything after the first = and keeps any later = signs, so TITLE=a=b gives
        /// a=b. A string with no = gives an empty string. The Substring drops the leading = that
        /// the join loop adds.
        /// </summary>
        private string ExtractValue(string str)
        {
            string temp = "";
            string[] vals = str.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                for (int ii = 1; ii < vals.Length; ii++)
                    temp = temp + "=" + vals[ii];
                if (temp.Length > 0)
                    temp = temp.Substring(1);
            }
            return temp;
        }

        private void RemoveStructureType(Keyword kw)
        {
            // The TYPE line must start with whitespace. StructureType stays set after a structure
            // TYPE line, so that line and every line after it are deleted. This continues until a
            // TYPE= line of another type clears the flag, and that line is kept.
            Regex regex = new Regex(@"^\s+TYPE\s*=\s*(?<type>.*)", RegexOptions.IgnoreCase);
            bool StructureType = false;
            bool Updated = false;

            int ii;
            for (ii = 0; ii < kw.LineCount(); ii++)
            {
                Match mm = regex.Match(kw.GetLine(ii));
                if (mm.Success)
                {
                    StructureType = (mm.Groups["type"].Value.StartsWith("structure", StringComparison.OrdinalIgnoreCase));
                }
                if (StructureType)
                {
                    kw.RemoveLine(ii);
                    Updated = true;
                    // Step back so the line that shifted into index ii is examined.
                    ii--;
                }
            }
            if (Updated)
                LogManager.AddFormat("Removed TYPE=STRUCTURE from keyword {0}", false, kw.Name);
        }

        private void UpdateStatisticsKeyword(Keyword kw)
        {
            // regex1 finds a TYPE=motion line (leading whitespace required) and captures whatever
            // follows motion as rest. regex2 finds any line with a LOCATION= field.
            Regex regex1 = new Regex(@"^(?<type>\s+TYPE\s*=\s*motion)(?<rest>.*)$", RegexOptions.IgnoreCase);
            Regex regex2 = new Regex(@"LOCATION\s*=(?<locInfo>.*)", RegexOptions.IgnoreCase);

            int ii;
            Match mm;
            string[] vals;
            string s;
            string ln;

            for (ii = 0; ii < kw.LineCount(); ii++)
            {
                ln = kw.GetLine(ii);
                mm = regex1.Match(ln);
                if (mm.Success)
                {
                    // motion is replaced by KINEMATIC and the rest is kept, so " TYPE=MOTION, X"
                    // becomes " TYPE=KINEMATIC, X".
                    kw.SetLine(ii, " TYPE=KINEMATIC" + mm.Groups["rest"].Value);
                    // The line at the very next index is taken as the data line, even if it is
                    // blank or a comment. The extra increment also makes the for loop step past
                    // it.
                    ii++;
                    if (ii < kw.LineCount())
                    {
                        vals = DataLineParser.UseParserToSplitSimpleList(kw.GetLine(ii), false);
                        if (vals.Length > 1)    // can't be, but not going to throw exception over it
                        {
                            // Keeps the first two fields, adds PARA=M, then adds the remaining
                            // fields except bare location fields. A bare location field starts
                            // with location and is at most 9 characters once trimmed, such as
                            // LOCATION= with no value. LOCATION=P1 is 11 characters, so it stays.
                            s = " " + vals[0].Trim() + ", " + vals[1].Trim() + ", PARA=M";
                            for (int j = 2; j < vals.Length; j++)
                                if (!vals[j].Trim().ToLower().StartsWith("location") || (vals[j].Trim().Length > 9))
                                    s = s + ", " + vals[j].Trim();
                            kw.SetLine(ii, s);
                        }
                    }
                }
                else
                {
                    // Any other line with a LOCATION= field loses only its bare location fields.
                    // The line is rebuilt with ", " separators and the first comma is cut, which
                    // leaves one leading space, so ", A, B" becomes " A, B".
                    mm = regex2.Match(ln);
                    if (mm.Success)
                    {
                        vals = DataLineParser.UseParserToSplitSimpleList(ln, false);
                        if (vals.Length > 1)
                        {
                            s = "";
                            foreach (string z in vals)
                                if (!z.Trim().ToLower().StartsWith("location") || (z.Trim().Length > 9))
                                    s = s + ", " + z.Trim();
                            if (s.Length > 0)
                                s = s.Substring(1);
                            kw.SetLine(ii, s);
                        }
                    }
                }
            }
        }

        private void UpdateSpectrumKeyword(Keyword kw)
        {
            Regex regex = new Regex(@"^(?<type>\s+TYPE\s*=\s*motion)(?<rest>.*)$", RegexOptions.IgnoreCase);

            int ii;
            Match mm;

            // Same TYPE=motion to TYPE=KINEMATIC rewrite as for *STATISTICS, but with no data-line
            // change and no log entry.
            for (ii = 0; ii < kw.LineCount(); ii++)
            {
                mm = regex.Match(kw.GetLine(ii));
                if (mm.Success)
                {
                    kw.SetLine(ii, " TYPE=KINEMATIC" + mm.Groups["rest"].Value);
                }
            }
        }

        private void UpdateRAOKeywords()
        {
            bool Updated = false;

            List<Keyword> kws = FindKeywords("*RAO,OPTION=H");
            List<Keyword> kw2s = FindKeywords("*RAO,OPTION=R");

            foreach (Keyword kw in kws)
            {
                kw.Rename("*RAO");
                if (kw.LineCount() > 1)
                {
                    kw.InsertLine(2, " OPTION=H");
                    Updated = true;
                }
            }
            if (Updated)
                LogManager.Add("Converted *RAO, OPTION=H to Cyrarex Version 8 format.");
            // Reset so the OPTION=R message reflects only the second list.
            Updated = false;

            foreach (Keyword kw in kw2s)
            {
                kw.Rename("*RAO");
                if (kw.LineCount() > 1)
                {
                    kw.InsertLine(2, " OPTION=R");
                    Updated = true;
                }
            }
            if (Updated)
                LogManager.Add("Converted *RAO, OPTION=R to Cyrarex Version 8 format.");
        }
        private void RemoveObsoleteKeywords()
        {
            List<Keyword> kws = FindKeywords("*VIEWPOINT");
            // CommentOut inserts "C Obsolete Keyword" first, then prefixes "C " to the title and
            // to every other line not already a comment.
            foreach (Keyword kw in kws)
                kw.CommentOut("Obsolete Keyword");
            if (kws.Count > 0)
                LogManager.Add("Commented out obsolete keyword *VIEWPOINT");

            kws = FindKeywords("*INDEPENDENT VARIABLE");
            foreach (Keyword kw in kws)
                kw.CommentOut("Obsolete Keyword");
            if (kws.Count > 0)
                LogManager.Add("Commented out obsolete keyword *INDEPENDENT VARIABLE");
        }

        private void ProcessAxesKeywords()
        {
            int ii, jj;

            List<Keyword> kws = FindKeywords("*AXES");
            foreach (Keyword s in kws)
            {
                // Each keyword is renamed whether or not any line pair gets converted.
                s.Rename("*AXIS/VECTOR");
                // Lines are taken in pairs, starting after the title and skipping blanks and
                // comments. ii is the axis line and jj is the line after it. The walk ends when
                // fewer than two lines remain, so an unpaired last line is left alone.
                ii = s.NextContentLineAfter(0);
                jj = (ii > 0) ? s.NextContentLineAfter(ii) : -1;

                string vals1, vals2;
                string[] sp;
                int jj2;
                string st;
                while (ii > 0 && jj > 0)
                {
                    vals1 = s.GetLine(ii);
                    vals2 = s.GetLine(jj);
                    sp = DataLineParser.UseParserToSplitSimpleList(vals2, false);

                    // Only pairs whose second line splits into fewer than 7 fields become vectors.
                    // The AXIS= search is case-sensitive and needs the tag after position 0 with
                    // some text after it. For example, " AXIS=A1" becomes " VECTOR=A1" and A1 is
                    // recorded.
                    if (sp.Count() < 7)
                    {
                        jj2= vals1.IndexOf("AXIS=");
                        if (jj2>0 && jj2+5< vals1.Length)
                        {
                            st=vals1.Substring(jj2+5).Trim();
                            s.SetLine(ii, " VECTOR=" + st);
                            _vectorNames.Add(st.ToUpper());
                        }
                    }

                    ii = s.NextContentLineAfter(jj);
                    jj = (ii > 0) ? s.NextContentLineAfter(ii) : -1;
                }
            }
            if (kws.Count > 0)
                LogManager.Add("Converted *AXES to Cyrarex Version 8 format *AXIS/VECTOR");

        }

        private void UpdateTimetraceKeyword()
        {
            // since start and end can be on lines by themselves in 7.5, where they are required to be together in 8.0, don't blindly strip out start=n, end=n (as for other keywords), just look for this as the only item in a line
            Regex regexType = new Regex(@"^\s+TYPE\s*=", RegexOptions.IgnoreCase);
            Regex regexStartEnd = new Regex(@"^\s+START\s*=\s*[^ ,]+(,\s*|\s+)END\s*=\s*[^ ,]+\s*$", RegexOptions.IgnoreCase);
            Regex rgxAxAn = new Regex(@"^\s+TYPE\s*=\s*AXIS_ANGLE", RegexOptions.IgnoreCase);
            Regex rgxElAn = new Regex(@"^\s+TYPE\s*=\s*ELEMENT_ANGLE", RegexOptions.IgnoreCase);
            Regex rgxVeAn = new Regex(@"^\s+TYPE\s*=\s*VECTOR_ANGLE", RegexOptions.IgnoreCase);

            // ParametersStarted and StartEndLine are reset for each keyword below; the other flags
            // gather what was changed in any *TIMETRACE keyword for the log.
            bool ParametersStarted = false;
            bool StartEndMoved, AxAn, ElAn, VeAn;
            StartEndMoved = AxAn = ElAn = VeAn = false;

            string StartEndLine = null;

            List<Keyword> kws = FindKeywords("*TIMETRACE", "$DATABASE POSTPROCESSING");
            int ii;
            string line;
            bool ok;
            string s;

            foreach (Keyword kw in kws)
            {
                ParametersStarted = false;
                StartEndLine = null;
                ii = kw.NextContentLineAfter(0);

                // ii walks the content lines. Every branch below moves it forward, and -1 from
                // NextContentLineAfter or from a helper ends work on this keyword.
                while (ii > 0)
                {
                    line = kw.GetLine(ii);
                    if (regexType.IsMatch(line))
                    {
                        ParametersStarted = true;
                        // At the first TYPE= line, a held START/END line is put right after it
                        // unless the line at the next index is already one. Clearing StartEndLine
                        // means later TYPE= lines get nothing.
                        if (StartEndLine!=null)
                        {
                            ok = false;
                            if (ii + 1 < kw.LineCount())
                            {
                                s = kw.GetLine(ii + 1);
                                ok = regexStartEnd.IsMatch(s);
                            }
                            if (!ok)
                            {
                                kw.InsertLine(ii+1, StartEndLine);
                                StartEndMoved = true;
                            }
                            StartEndLine = null;
                        }
                    }
                    else if (!ParametersStarted && regexStartEnd.IsMatch(line))
                    {
                        // The held line is deleted here, and NextContentLineAfter(ii-1) checks the
                        // line that moved into index ii. A held line with no TYPE= line after it
                        // is not put back.
                        StartEndLine = line;
                        kw.RemoveLine(ii);
                        ii = kw.NextContentLineAfter(ii-1);
                        continue;
                    }

                    // line was read before any insertion, so these checks still see the TYPE= line
                    // at ii. The helpers' START/END skip then steps over the inserted line.
                    if (rgxAxAn.IsMatch(line))
                    {
                        ii = ProcessTimetraceAxisAngle(kw, ii);
                        AxAn = true;
                    }
                    else if (rgxVeAn.IsMatch(line))
                    {
                        ii = ProcessTimetraceVectorAngle(kw, ii);
                        VeAn = true;
                    }
                    else if (rgxElAn.IsMatch(line))
                    {
                        // Only the type name changes; the data lines are kept as they are.
                        kw.SetLine(ii, " TYPE=ELEMENT_ELEMENT_ANGLE");
                        ElAn = true;
                        ii = kw.NextContentLineAfter(ii);
                    }
                    else
                    {
                        ii = kw.NextContentLineAfter(ii);
                    }
                }
            }

            if (StartEndMoved || AxAn || ElAn || VeAn)
            {
                LogManager.Add("Updated *TIMETRACE.");
                if (StartEndMoved)
                    LogManager.Add("Moved START=n, END=n line to after first TYPE= line.");
                if (AxAn)
                    LogManager.Add("Updated TYPE=AXIS_ANGLE to TYPE=ELEMENT_VECTOR_ANGLE/TYPE=ELEMENT_AXIS_ANGLE.");
                if (ElAn)
                    LogManager.Add("Updated TYPE=ELEMENT_ANGLE to TYPE=ELEMENT_ELEMENT_ANGLE.");
                if (VeAn)
                    LogManager.Add("Updated TYPE=VECTOR_ANGLE to TYPE=VECTOR_VECTOR_ANGLE.");
            }
        }

        private int ProcessTimetraceAxisAngle(Keyword keyword, int typeLineNo)
        {
            // Converts one TYPE=AXIS_ANGLE block. It returns the next content line after the data
            // line, or -1 to end the caller's walk.
            int dataLineNo = keyword.NextContentLineAfter(typeLineNo);
            string typeLine = keyword.GetLine(typeLineNo);

            // failsafe: if the next data line contains START or END, skip it.
            if (dataLineNo > 0)
            {
                string dataline = keyword.GetLine(dataLineNo).Trim();
                // The START/END check is a case-insensitive substring test, and at most one such
                // line is skipped.
                if (dataline.IndexOf("START", StringComparison.OrdinalIgnoreCase) != -1
                    || dataline.IndexOf("END", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    dataLineNo = keyword.NextContentLineAfter(dataLineNo);
                }
            }
            // With no data line, the type is still renamed and -1 ends the walk for this keyword.
            if (dataLineNo < 0)
            {
                keyword.SetLine(typeLineNo, "  TYPE=ELEMENT_AXIS_ANGLE");
                return -1;
            }

            string dataLine = keyword.GetLine(dataLineNo);
            string[] items = DataLineParser.UseParserToSplitSimpleList(dataLine, false);
            int n = items.Count();

            // The axis must be in the third field, and that field needs both AXIS and an =. The
            // axis name is everything after its first =.
            int i = n < 3 ? -1 : items[2].IndexOf("AXIS", StringComparison.OrdinalIgnoreCase);
            int j = n < 3 ? -1 : items[2].IndexOf('=');
            if (i == -1 || j == -1)
            {
                keyword.SetLine(typeLineNo, "C " + typeLine);
                keyword.SetLine(dataLineNo, "C " + dataLine);
                // Inserting at typeLineNo pushes both commented lines down by one, hence
                // dataLineNo++. The returned line then comes after them.
                keyword.InsertLine(typeLineNo, "C Invalid TYPE=AXIS_ANGLE specification removed");
                dataLineNo++;
            }
            else
            {
                string axis = items[2].Substring(j + 1).Trim();
                // Example: the data line " E1, E2, AXIS=V1", with V1 recorded by
                // ProcessAxesKeywords, becomes " E1, E2, VECTOR=V1". Fields after the third are
                // dropped in this form.
                if (_vectorNames.Contains(axis.ToUpper()))
                {
                    keyword.SetLine(typeLineNo, " TYPE=ELEMENT_VECTOR_ANGLE");
                    keyword.SetLine(dataLineNo, " " + items[0] + ", " + items[1] + ", VECTOR=" + axis);
                }
                else 
                {
                    keyword.SetLine(typeLineNo, " TYPE=ELEMENT_AXIS_ANGLE");
                    // When no vector has that name, the axis form keeps at most one extra field,
                    // the fourth, and drops any after it.
                    if (n < 4)
                        keyword.SetLine(dataLineNo, " " + items[0] + ", " + items[1] + ", AXIS=" + axis);
                    else
                        keyword.SetLine(dataLineNo, " " + items[0] + ", " + items[1] + ", AXIS=" + axis + ", " + items[3]);
                }

            }
            return keyword.NextContentLineAfter(dataLineNo);
        }


        private int ProcessTimetraceVectorAngle(Keyword keyword, int typeLineNo)
        {
            int dataLineNo = keyword.NextContentLineAfter(typeLineNo);
            string typeLine = keyword.GetLine(typeLineNo);
            // The type line is renamed before the data line is checked, so it keeps the new name
            // when no data line exists. The original text stays in typeLine for the commented-out
            // case.
            keyword.SetLine(typeLineNo, " TYPE=VECTOR_VECTOR_ANGLE");

            // failsafe: if the next data line contains START or END, skip it.
            if (dataLineNo > 0)
            {
                string dataline = keyword.GetLine(dataLineNo).Trim();
                if (dataline.IndexOf("START", StringComparison.OrdinalIgnoreCase) != -1
                    || dataline.IndexOf("END", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    dataLineNo = keyword.NextContentLineAfter(dataLineNo);
                }
            }
            if (dataLineNo < 0)
                return -1;

            string dataLine = keyword.GetLine(dataLineNo);
            string[] items = DataLineParser.UseParserToSplitSimpleList(dataLine, false);
            int n = items.Count();

            // The first and second fields both need VECTOR with an = somewhere after it, and each
            // name is the text after that =. Example: " VECTOR=A, VECTOR=B, X" becomes "
            // VECTOR1=A, VECTOR2=B, X". Fields from the fourth onward are dropped.
            int i = n < 2 ? -1 : items[0].IndexOf("VECTOR", 0, StringComparison.OrdinalIgnoreCase);
            int j = i < 0 ? -1 : items[0].IndexOf('=', i + 1);
            int k = n < 2 ? -1 : items[1].IndexOf("VECTOR", 0, StringComparison.OrdinalIgnoreCase);
            int l = k < 0 ? -1 : items[1].IndexOf('=', k + 1);
            if (i == -1 || j == -1 || k == -1 || l == -1)
            {
                keyword.SetLine(typeLineNo, "C " + typeLine);
                keyword.SetLine(dataLineNo, "C " + dataLine);
                // Same shift as in the axis case: the inserted note moves the data line down by
                // one.
                keyword.InsertLine(typeLineNo, "C Invalid TYPE=VECTOR_ANGLE specification removed");
                dataLineNo++;
            }
            else
            {
                string vector1 = items[0].Substring(j + 1).Trim();
                string vector2 = items[1].Substring(l + 1).Trim();

                if (n < 3)
                    keyword.SetLine(dataLineNo, " VECTOR1=" + vector1 + ", VECTOR2=" + vector2);
                else
                    keyword.SetLine(dataLineNo, " VECTOR1=" + vector1 + ", VECTOR2=" + vector2 + ", " + items[2]);
            }
            return keyword.NextContentLineAfter(dataLineNo);
        }
 
        private void RemoveFDUnitsCard()
        {
            // Only these three keyword names are cleaned, and each is looked up with the frequency
            // section name.
            List<Keyword> kws = FindKeywords("*STATISTICS", "$FREQUENCY POSTPROCESSING");
            List<Keyword> kws2 = FindKeywords("*ENVELOPE", "$FREQUENCY POSTPROCESSING");
            List<Keyword> kws3 = FindKeywords("*RAO", "$FREQUENCY POSTPROCESSING");

            foreach (Keyword kw in kws)
                RemoveFDUnitsCard(kw);
            foreach (Keyword kw in kws2)
                RemoveFDUnitsCard(kw);
            foreach (Keyword kw in kws3)
                RemoveFDUnitsCard(kw);
        }

        private void RemoveFDUnitsCard(Keyword keyword)
        {
            bool Removed = false;

            int n = keyword.LineCount();
            for (int i = 1; i < n; i++)
            {
                string s = keyword.GetLine(i);
                if (s.Length >= 6)
                {
                    // Searches for UNITS= anywhere in the line, ignoring case. If it is at the
                    // very start, the whole line is commented out. Otherwise the line is cut
                    // before it and trailing spaces and commas are trimmed. So " 1, 2, UNITS=SI"
                    // becomes " 1, 2", and " UNITS=SI" becomes an empty line.
                    int j = s.IndexOf("UNITS=", StringComparison.OrdinalIgnoreCase);
                    if (j >= 0)
                    {
                        if (j == 0)
                            keyword.SetLine(i, "C " + s);
                        else
                            keyword.SetLine(i, s.Substring(0, j).TrimEnd(new char[] { ' ', ',' }));
                        Removed = true;
                    }
                }
            }

            if (Removed)
            {
                // The note goes right after the title, once for each keyword that was changed.
                keyword.InsertLine(1, "C Obsolete UNITS= specifications removed by importer");
                LogManager.AddFormat("Obsolete UNITS= specifications removed from keyword {0}.", false, keyword.Name);
            }
        }
    }
}
