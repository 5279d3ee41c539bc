using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BRANELOR.Cyrarex.Util;
using BRANELOR.Cyrarex.Util.IO;
using BRANELOR.Cyrarex.Core;
using System.Text.RegularExpressions;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// Handles project importing of Fatigue Keyword files (.FIL).
    /// </summary>
    public class FilKeywordFile : KeywordFile
    {
        /// <summary>
        /// Dictionary that points keywords to the section they reside in.
        /// </summary>
        private static Dictionary<string, KeywordFileSectionSyntax> _syntax;

        //___________________________________________________CONSTRUCTORS

        /// <summary>
        /// Default static constructor.
        /// </summary>
        static FilKeywordFile()
        {
            _syntax = GetSyntaxList("$LIFEFREQUENCY");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileType">The FileType object to process.</param>
        /// <param name="importer">A reference to the Importer this FileType is a part of.</param>
        public FilKeywordFile(FileType fileType, Importer importer) :
            base(fileType, importer)
        {
        }

        //___________________________________________________METHODS

        /// <summary>
        /// Read and process the file. This is not a normal fatigue keyword processing, it is custom to merge several
        /// fatigue keyword lists together.
        /// </summary>
        public override bool ReadAndProcess(IEnumerable<FileType> FileList)
        {
            List<string> keywordLines = new List<string>();
            bool retval = false;
            try
            {
                foreach (FileType file in FileList)
                {
                    // Every file is read whole before any parsing starts; any exception here,
                    // including a missing file, is logged by the catch below and the method
                    // returns false.
                    string[] lines = File.ReadAllLines(file.FileHelper.FullPath);
                    if (file.FileHelper.ExtensionEquals(".FIL"))
                    {
                        keywordLines.Add("*SEASTATE FILES");
                        bool isFile = true;
                        // Lines in a .FIL file alternate as file name then percentage, starting
                        // with a file name. An odd line count leaves a trailing FILE= line with no
                        // PERCENT= line after it.
                        foreach (var indivLine in lines)
                        {
                            if (isFile)
                            {
                                keywordLines.Add(" FILE=\"" + CommonOperations.StripQuotes(indivLine, true) + "\"");
                            }
                            else
                            {
                                keywordLines.Add(" PERCENT=" + indivLine.Trim());
                            }
                            isFile = !isFile;
                        }
                    }
                    else
                    {
                        // Files with any other extension are passed through unchanged, so their
                        // keywords follow the seastate block in FileList order.
                        keywordLines.AddRange(lines);
                    }
                }
                // Read and Process run on the merged lines, so keywords from all input files are
                // handled as one file.
                Read(keywordLines);
                Process();
                retval = true;
            }
            catch (Exception ex)
            {
                LogManager.Add(ex.Message);
            }
            return retval;
        }

        /// <summary>
        /// Processes the contents of the file for conversion.
        /// </summary>
        public override void Process()
        {
            // Find wave files
            List<string> assocWaveFiles = new List<string>();
            // Wave files named by RAO= on *DIRECTION lines are collected and copied before any
            // keyword rewriting takes place.
            ScanForAssociatedFiles("*DIRECTION", "RAO=", assocWaveFiles);
            CopyAssociatedFiles(assocWaveFiles);

            // Order matters here. The hot spot pass adds *HOT SPOT SETS and *FATIGUE DATA to
            // Sections[0], and MoveKeywordsToCorrectSections then relocates them along with
            // everything else.
            ProcessFatigueKeywords();
            ProcessBlocksKeywords();
            UpdateSNCurveKeyword();
            UpdatePropertiesKeyword();

            // Move Fatigue Keywords to appropriate places
            MoveKeywordsToCorrectSections(_syntax);
        }

        /// <summary>
        /// Process any fatigue keywords that need it.
        /// </summary>
        private void ProcessFatigueKeywords()
        {
            List<Keyword> hsList = FindKeywords("*HOT SPOTS");
            List<Keyword> scfList = FindKeywords("*SCF");

            // There must be at least one *HOT SPOTS keyword
            if (hsList.Count < 1)
            {
                return;
            }

            // This matches a member line ending in NODE=1 to NODE=4, separated by a comma or
            // whitespace. Rest keeps the text before the separator, so "12 34, NODE=2" gives Rest
            // "12 34" and LocalNode "2".
            Regex nodeLineMatcher = new Regex(@"^(?<Rest>.*[^,])[,\s]\s*NODE=\s*(?<LocalNode>[1-4])\s*$", RegexOptions.IgnoreCase);
            List<OldHotSpotInfo> allHsInfo = new List<OldHotSpotInfo>();

            // Scan all the HS keywords into our list
            Dictionary<string, DataLineParser.TagType> hsParserTags = new Dictionary<string, DataLineParser.TagType>();
            hsParserTags["SET="] = DataLineParser.TagType.TagSingleValue;
            hsParserTags["STRESS="] = DataLineParser.TagType.TagSingleValue;
            hsParserTags["TB="] = DataLineParser.TagType.TagSingleValue;
            hsParserTags["OUTPUT="] = DataLineParser.TagType.TagSingleValue;
            hsParserTags["GEN="] = DataLineParser.TagType.TagSingleValue;
            foreach (Keyword oldHsKw in hsList)
            {
                // Content lines are read from the first line after 0, the keyword line. The check
                // that every line was converted, further down, depends on the same convention.
                int index = oldHsKw.NextContentLineAfter(0);
                OldHotSpotInfo currentSet = null;
                while (index != -1)
                {
                    string currentLine = oldHsKw.GetLine(index);
                    string currentTrim = currentLine.Trim();

                    if (currentTrim.StartsWith("SET=", StringComparison.OrdinalIgnoreCase))
                    {
                        // The values come back in tag order SET, STRESS, TB, OUTPUT. GEN= is
                        // parsed as a tag but its value is not passed on.
                        string[] values = DataLineParser.UseParserToSplitSimpleList(currentTrim, hsParserTags, false);
                        int valcount = values.Count();
                        if (valcount > 0)
                        {
                            OldHotSpotInfo hsSet = new OldHotSpotInfo(
                                                            values[0],
                                                            valcount > 1 ? values[1] : "",
                                                            valcount > 2 ? values[2] : "",
                                                            valcount > 3 ? values[3] : ""
                                                       );
                            currentSet = hsSet;
                            allHsInfo.Add(hsSet);
                            // After a line is removed, the index steps back one so that
                            // NextContentLineAfter lands on the line that shifted into the removed
                            // line's place.
                            oldHsKw.RemoveLine(index);
                            index--; // move back one spot
                        }

                    }
                    else if (currentSet != null)
                    {
                        Match match = nodeLineMatcher.Match(currentLine);
                        if (match.Success)
                        {
                            string restOfNode = match.Groups["Rest"].Value;
                            string localNode = match.Groups["LocalNode"].Value;
                            if (currentSet.SetMembers.ContainsKey(localNode))
                            {
                                currentSet.SetMembers[localNode].Add(restOfNode);
                                oldHsKw.RemoveLine(index);
                                index--; // move back one spot
                            }
                        }
                    }

                    // Go to next content line in HS keyword
                    index = oldHsKw.NextContentLineAfter(index);
                }

                // If any content line survives, the keyword is kept but commented out rather than
                // dropped, so unconverted data stays visible in the output.
                if (oldHsKw.NextContentLineAfter(0) > 0)
                {
                    // The only lines left undeleted are simply comments or errors. Create a log file message, and comment the keywords out.
                    LogManager.Add("The Keyword *HOT SPOT has some lines that could not be converted:", oldHsKw);
                    oldHsKw.CommentOut("The *HOT SPOTS keyword had the following lines which could not be converted");
                }
                else
                {
                    // remove the entire keyword since all the lines have been removed
                    RemoveKeyword(oldHsKw);
                }
            }

            // Scan the SCF keywords
            foreach (Keyword scfKw in scfList)
            {
                int index = scfKw.NextContentLineAfter(0);
                OldHotSpotInfo currentSet = null;
                while (index != -1)
                {
                    string currentLine = scfKw.GetLine(index);
                    string currentTrim = currentLine.Trim();

                    // An SCF SET= line only selects a set already defined in *HOT SPOTS; if the
                    // name is not found, the line is kept as unconvertible.
                    if (currentTrim.StartsWith("SET=", StringComparison.OrdinalIgnoreCase))
                    {
                        // "SET=" is 4 characters long, so Substring(4) yields the set name.
                        string currentSetName = currentTrim.Substring(4).Trim();
                        currentSet = allHsInfo.Find((p) => { return p.Name.Equals(currentSetName, StringComparison.OrdinalIgnoreCase); });
                        if (currentSet != null)
                        {
                            scfKw.RemoveLine(index);
                            index--; // move back one spot
                        }
                    }
                    else if (currentSet != null)
                    {
                        // Only the first data line after a matched SET= is taken as the SCF. Sets
                        // that are never matched keep the default of "1.0".
                        currentSet.SCF = currentTrim;
                        currentSet = null; // currentSet was found, so stop filling it with SCF info.
                        scfKw.RemoveLine(index);
                        index--; // move back one spot
                    }

                    // Go to next content line in SCF keyword
                    index = scfKw.NextContentLineAfter(index);
                }

                if (scfKw.NextContentLineAfter(0) > 0)
                {
                    // The only lines left undeleted are simply comments or errors. Create a log file message, and comment the keywords out.
                    LogManager.Add("The Keyword *SCF has some lines that could not be converted:", scfKw);
                    scfKw.CommentOut("The *SCF keyword had the following lines which could not be converted");
                }
                else
                {
                    // remove the entire keyword since all the lines have been removed
                    RemoveKeyword(scfKw);
                }
            }

            // Create the two new keywords: *HOT SPOT SETS, *FATIGUE DATA
            Keyword hsSetsKw = new Keyword("*HOT SPOT SETS");
            Keyword fatDataKw = new Keyword("*FATIGUE DATA");
            foreach (OldHotSpotInfo hsInfo in allHsInfo)
            {
                hsSetsKw.Add(String.Format(" SET={0}", hsInfo.Name));
                foreach (var node in hsInfo.SetMembers.Keys)
                {
                    // A node number appears only when it has members, and node numbers are written
                    // in the order 1, 2, 3, 4.
                    if (hsInfo.SetMembers[node].Count >= 1)
                    {
                        hsSetsKw.Add(String.Format(" NODE={0}", node));
                        foreach (string elem in hsInfo.SetMembers[node])
                        {
                            hsSetsKw.Add(elem);
                        }
                    }
                }

                fatDataKw.Add(String.Format(" SET={0}", hsInfo.Name));
                StringBuilder sb = new StringBuilder();
                sb.Append(" CURVE=");
                sb.Append(hsInfo.Name);
                sb.Append(", SCF=");
                sb.Append(hsInfo.SCF);
                // Empty options are kept as empty fields so later values stay in the same
                // positions. Each option always occupies its own comma-separated slot.
                if (hsInfo.StressType.Length > 0)
                {
                    sb.Append(", STRESS=");
                    sb.Append(hsInfo.StressType);
                }
                else
                {
                    sb.Append(", "); // STRESS is optional
                }

                if (hsInfo.ThresholdThickness.Length > 0)
                {
                    sb.Append(", TB=");
                    sb.Append(hsInfo.ThresholdThickness);
                }
                else
                {
                    sb.Append(", ");
                }
                // This writes one more empty field between TB and ESTIMATE.
                sb.Append(", ");

                if (hsInfo.OutputOption.Length > 0)
                {
                    sb.Append(", ESTIMATE=");
                    sb.Append(hsInfo.OutputOption);
                }
                else
                {
                    sb.Append(", ");
                }
                fatDataKw.Add(sb.ToString());
            }

            // The header line counts as one line, so a count greater than 1 means at least one
            // data line was added.
            if (hsSetsKw.LineCount() > 1)
            {
                LogManager.Add("*HOT SPOT SETS added based on information in the *HOT SPOTS keyword.");
                Sections[0].Add(hsSetsKw);
            }

            if (fatDataKw.LineCount() > 1)
            {
                LogManager.Add("*FATIGUE DATA added based on information in the *HOT SPOTS and *SCF keywords.");
                Sections[0].Add(fatDataKw);
            }
        }

        /// <summary>
        /// Concatenate all the *BLOCKS keywords together.
        /// </summary>
        private void ProcessBlocksKeywords()
        {
            List<Keyword> kwlist = FindKeywords("*BLOCKS");
            int count = kwlist.Count();
            // With zero or one *BLOCKS keyword there is nothing to concatenate.
            if (count < 2) // there can be only 1 or less if we get to here - so we don't really have to check... just return for efficiency if we should.
            {
                return;
            }

            // Combine the first list with all the other ones
            Keyword combinedKw = kwlist[0];
            for (int i = 1; i < count; i++)
            {
                // The later *BLOCKS keywords are appended to the first one in the order they were
                // found, then removed.
                combinedKw.Append(kwlist[i]);
                RemoveKeyword(kwlist[i]);
            }
            LogManager.Add("Concatenated all the *BLOCKS keywords together.");
        }

        /// <summary>
        /// Update the *S-N CURVE keyword so that it points to the correct curve.
        /// </summary>
        private void UpdateSNCurveKeyword()
        {
            // This is a 1 for 1 change. Simply change the *S-N CURVE to add point to the curve name.
            List<Keyword> snCurveKwList = FindKeywords("*S-N CURVE");
            // "UNUSED" is the curve name for any TYPE= line that appears before a SET= line.
            // curName carries over from one keyword to the next.
            string curName = "UNUSED";
            bool changedSomething = false;
            foreach (Keyword kw in snCurveKwList)
            {
                // convert SET= to CURVE=[SET NAME] // Change *TYPE to the *CURVE
                int index = kw.NextContentLineAfter(0);
                while (index != -1)
                {
                    string currentLine = kw.GetLine(index).Trim();

                    if (currentLine.StartsWith("SET=", StringComparison.OrdinalIgnoreCase))
                    {
                        curName = currentLine.Substring(4).Trim();
                        // After this removal the following line has shifted into the same index,
                        // so the search starts again from the line before it.
                        kw.RemoveLine(index);
                        index = kw.NextContentLineAfter(index - 1);
                    }
                    else
                    {
                        if (currentLine.StartsWith("TYPE=", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only TYPE= lines are rewritten. For example, after SET=A, the line
                            // "TYPE=X" becomes " CURVE=A, TYPE=X".
                            kw.SetLine(index, " CURVE=" + curName + ", " + currentLine);
                            changedSomething = true;
                        }
                        index = kw.NextContentLineAfter(index);
                    }
                }
            }

            if (changedSomething)
            {
                LogManager.Add("Converted the keyword *S-N CURVE to Cyrarex Version 8 format.");
            }
        }

        private void UpdatePropertiesKeyword()
        {
            List<Keyword> propKwList = FindKeywords("*PROPERTIES");
            bool changedSomething = false;
            foreach (Keyword kw in propKwList)
            {
                int index = kw.NextContentLineAfter(0);
                while (index != -1)
                {
                    string currentLine = kw.GetLine(index).Trim();
                    if (currentLine.StartsWith("RECALCULATE=", StringComparison.OrdinalIgnoreCase))
                    {
                        kw.SetLine(index, "C " + currentLine ); // comment out the text
                        // The note is inserted above the commented line, which pushes the
                        // commented line down to index+1.
                        kw.InsertLine(index, "C Geometric properties are always recalculated");
                        changedSomething = true;
                        // The index is advanced past the commented line so the search continues
                        // after it, not on the line just rewritten.
                        index++; // do not reconsider this line
                    }
                    index = kw.NextContentLineAfter(index);
                }
            }

            if (changedSomething)
            {
                LogManager.Add("RECALCULATE= in *PROPERTIES have been commented out as they are no longer required.");
            }
        }

        private class OldHotSpotInfo
        {
            public OldHotSpotInfo(string name, string stress, string tb, string output)
            {
                // AfterEquals strips any "NAME=" prefix, for example "SET=A1" becomes "A1". Input
                // with no '=' or with nothing after it is returned unchanged.
                Name = AfterEquals(name);
                StressType = AfterEquals(stress);
                ThresholdThickness = AfterEquals(tb);
                OutputOption = AfterEquals(output);
                SCF = "1.0";
                SetMembers = new Dictionary<string, List<string>>();
                // These four keys are the only local node numbers accepted; a node line whose
                // number is not among them is never stored.
                SetMembers["1"] = new List<string>();
                SetMembers["2"] = new List<string>();
                SetMembers["3"] = new List<string>();
                SetMembers["4"] = new List<string>();
            }

            private string AfterEquals(string input)
            {
                int index = input.IndexOf('=');
                if ((index == -1) || (index + 1 >= input.Length))
                {
                    return input;
                }
                else
                {
                    // Only trailing whitespace is trimmed, so spaces after '=' remain, as in "SET=
                    // A" giving " A".
                    return input.Substring(index + 1).TrimEnd();
                }
            }
            public string Name;
            public string StressType;
            public string ThresholdThickness;
            public string OutputOption;
            public string SCF;
            public Dictionary<string, List<string>> SetMembers;
        }
    }
}
