/*
 * Merges several input files into one keyword list, converts the old hot spot and histogram
 * keywords into the newer forms, then moves every keyword into its section. ReadAndProcess builds
 * the combined line list, with .SEA files turned into a *SEASTATE FILES keyword, and then calls
 * Read and Process in that order. Process first rewrites *HOT SPOT DATA and *HISTOGRAM into *HOT
 * SPOT SETS and *HISTOGRAM DATA, then IsModeOne picks which of the two static syntax tables
 * decides where keywords go.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using BRANELOR.Cyrarex.Util;
using BRANELOR.Cyrarex.Util.IO;
using BRANELOR.Cyrarex.Core;
using System.Text.RegularExpressions;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// Handles project importing of Fatigue Keyword files.
    /// </summary>
    public class LftKeywordFile : KeywordFile
    {
        /// <summary>
        /// Dictionaries that point keywords to the section they reside in.
        /// </summary>
        private static Dictionary<string, KeywordFileSectionSyntax> _fatigueSyntax;
        /// <summary>
        /// Used by Process only when IsModeOne finds none of its listed keywords; otherwise
        /// _fatigueSyntax is used.
        /// </summary>
        private static Dictionary<string, KeywordFileSectionSyntax> _cycleSyntax;

        //___________________________________________________CONSTRUCTORS

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileType">The FileType object to process.</param>
        /// <param name="importer">A reference to the Importer this FileType is a part of.</param>
        public LftKeywordFile(FileType fileType, Importer importer) :
            base(fileType, importer)
        {
        }

        // static constructor - gets syntax data for specific files
        static LftKeywordFile()
        {
            // Both tables are loaded once per type, before any instance runs Process.
            _fatigueSyntax = GetSyntaxList("$LIFETIME FATIGUE");
            _cycleSyntax = GetSyntaxList("$LIFETIME CYCLE");
        }


        //___________________________________________________METHODS

        /// <summary>
        /// Processes the contents of the file for conversion.
        /// </summary>
        public override void Process()
        {
            // IsModeOne's list includes *HOT SPOT SETS and *HISTOGRAM DATA, the keywords this step
            // can create, so running it first lets them count toward choosing the fatigue syntax
            // if FindKeywords sees them.
            ProcessFatigueKeywords();

            //Move Fatigue Keywords to appropriate places based upon mode
            if (IsModeOne())
            {
                MoveKeywordsToCorrectSections(_fatigueSyntax);
            }
            else
            {
                MoveKeywordsToCorrectSections(_cycleSyntax);
            }
        }

        /// <summary>
        /// Read and process the file. This is not a normal fatigue keyword processing, it is custom to merge two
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
                    string[] lines = File.ReadAllLines(file.FileHelper.FullPath);
                    // A .SEA file's lines alternate between file name and percentage, so "a.wav",
                    // "30" becomes FILE="a.wav" and PERCENT=30; blank lines also take a turn, and
                    // an odd line count leaves the last file with no PERCENT line.
                    if (file.FileHelper.ExtensionEquals(".SEA"))
                    {
                        keywordLines.Add("*SEASTATE FILES");
                        bool isFile = true;
                        foreach (var indivLine in lines)
                        {
                            if (isFile)
                            {
                                // Any quotes on the name are stripped and the name is wrapped in
                                // double quotes again, so quoted and unquoted names give the same
                                // line.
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
                        // Other files are added verbatim, so keywords keep the order of FileList.
                        keywordLines.AddRange(lines);
                    }
                }
                Read(keywordLines);
                Process();
                retval = true;
            }
            catch { }
            return retval;
        }

        private bool IsModeOne()
        {
            // A single keyword from this list is enough to return true.
            string[] keywordsToFind = { "*S-N CURVE", "*FATIGUE DATA", "*TD OPTIONS", "*PDF", "*HISTOGRAM DATA", "*HOT SPOT SETS" };
            foreach (var kw in keywordsToFind)
            {
                List<Keyword> kws = FindKeywords(kw);
                if (kws.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void ProcessFatigueKeywords()
        {
            List<Keyword> hsList = FindKeywords("*HOT SPOT DATA");
            List<Keyword> histogramList = FindKeywords("*HISTOGRAM");

            // There must be at least one *HOT SPOT keyword
            if (hsList.Count < 1)
            {
                return;
            }

            // Rest must end in a character other than a comma, then a comma or whitespace
            // separates it from NODE=; for " 101, 102, NODE=2", Rest is " 101, 102" with its
            // leading space, because the untrimmed line is matched, and LocalNode is "2".
            Regex nodeLineMatcher = new Regex(@"^(?<Rest>.*[^,])[,\s]\s*NODE=\s*(?<LocalNode>([1-4]|ALL))\s*$", RegexOptions.IgnoreCase);
            List<OldHotSpotInfo> allHsInfo = new List<OldHotSpotInfo>();

            // Scan all the HS keywords into our list
            Dictionary<string, DataLineParser.TagType> hsParserTags = new Dictionary<string, DataLineParser.TagType>();
            hsParserTags["SET="] = DataLineParser.TagType.TagSingleValue;
            hsParserTags["HISTOGRAM="] = DataLineParser.TagType.TagSingleValue;
            hsParserTags["LOCATION="] = DataLineParser.TagType.TagSingleValue;
            foreach (Keyword oldHsKw in hsList)
            {
                int index = oldHsKw.NextContentLineAfter(0);
                OldHotSpotInfo currentSet = null;
                while (index != -1)
                {
                    string currentLine = oldHsKw.GetLine(index);
                    string currentTrim = currentLine.Trim();

                    // Each SET= line opens a new set; content lines before the first SET= stay in
                    // place and end up in the leftover check.
                    if (currentTrim.StartsWith("SET=", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] values = DataLineParser.UseParserToSplitSimpleList(currentTrim, hsParserTags, false);
                        int valcount = values.Count();
                        if (valcount > 0)
                        {
                            OldHotSpotInfo hsSet = new OldHotSpotInfo(
                                                            values[0],
                                                            valcount > 1 ? values[1] : "",
                                                            valcount > 2 ? values[2] : ""
                                                       );
                            currentSet = hsSet;
                            allHsInfo.Add(hsSet);
                            oldHsKw.RemoveLine(index);
                            // RemoveLine shifts the following lines up, so stepping back lets
                            // NextContentLineAfter land on the line that moved into this slot.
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
                            if (localNode.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                            {
                                // ALL is stored under local node 4.
                                localNode = "4";
                            }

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

                // A content line still present means something was not converted, so the keyword
                // is kept as a comment and logged instead of being removed.
                if (oldHsKw.NextContentLineAfter(0) > 0)
                {
                    // The only lines left undeleted are simply comments or errors. Create a log file message, and comment the keywords out.
                    LogManager.Add("The Keyword *HOT SPOT DATA has some lines that could not be converted:", oldHsKw);
                    oldHsKw.CommentOut("The *HOT SPOTS DATA keyword had the following lines which could not be converted");
                }
                else
                {
                    // remove the entire keyword since all the lines have been removed
                    RemoveKeyword(oldHsKw);
                }
            }

            // Create the new keywords: *HOT SPOT SETS, *HISTOGRAM DATA.
            // Create *HOT SPOT SETS - it is an append of HOT SPOT DATA
            // Create *HISTOGRAM DATA - it is an append of HOT SPOT DATA and HISTOGRAM

            string currentRange = "1"; // default value
            // Only the first *HISTOGRAM is used: its first content line becomes the RANGE value,
            // and later ones are commented out; with no content line the range stays "1".
            for (int i = 0; i < histogramList.Count(); i++)
            {
                Keyword histKw = histogramList[i];
                if (i == 0)
                {
                    int index = histKw.NextContentLineAfter(0);
                    // NextContentLineAfter gives -1 when there is no content line, which leaves
                    // the default in place.
                    if (index > 0)
                    {
                        currentRange = histKw.GetLine(index).Trim();
                    }
                    RemoveKeyword(histKw);
                }
                else
                {
                    histKw.CommentOut("One *HISTOGRAM keyword was found an processed. Subsequent instances of the keyword were ignored.");
                }
            }

            Keyword hsSetsKw = new Keyword("*HOT SPOT SETS");
            Keyword histogramsKw = new Keyword("*HISTOGRAM DATA");
            // The RANGE line goes in before any set entries, so it already counts toward the
            // LineCount test below.
            histogramsKw.Add(String.Format(" RANGE={0}", currentRange));
            foreach (OldHotSpotInfo hsInfo in allHsInfo)
            {
                hsSetsKw.Add(String.Format(" SET={0}", hsInfo.Name));
                foreach (var node in hsInfo.SetMembers.Keys)
                {
                    // Local nodes with no element lines get no NODE= line.
                    if (hsInfo.SetMembers[node].Count >= 1)
                    {
                        hsSetsKw.Add(String.Format(" NODE={0}", node));
                        foreach (string elem in hsInfo.SetMembers[node])
                        {
                            hsSetsKw.Add(elem);
                        }
                    }
                }

                // Create the histograms entry
                if (hsInfo.HistogramOption.Equals("YES", StringComparison.OrdinalIgnoreCase))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(" SET=");
                    sb.Append(hsInfo.Name);
                    if (hsInfo.StressPoint.Length > 0)
                    {
                        sb.Append(", LOCATION=");
                        sb.Append(hsInfo.StressPoint);
                    }
                    histogramsKw.Add(sb.ToString());
                }
            }

            // Each parsed set adds a SET= line, so this keyword is added whenever at least one set
            // was found.
            if (hsSetsKw.LineCount() > 1)
            {
                LogManager.Add("*HOT SPOT SETS added based on information in the *HOT SPOT DATA keyword.");
                // New keywords go into the first section; MoveKeywordsToCorrectSections in Process
                // then moves them with the rest.
                Sections[0].Add(hsSetsKw);
            }

            if (histogramsKw.LineCount() > 1)
            {
                LogManager.Add("*HISTOGRAM DATA added based on information in the *HOT SPOT DATA and *HISTOGRAM keywords.");
                Sections[0].Add(histogramsKw);
            }
        }

        private class OldHotSpotInfo
        {
            /// <summary>
            /// Missing values arrive as empty strings; all four local-node lists are created up
            /// front, so node lines for 1 to 4, or ALL, always find a list.
            /// </summary>
            public OldHotSpotInfo(string name, string histogramOpt, string stressPt)
            {
                Name = AfterEquals(name);
                HistogramOption = AfterEquals(histogramOpt);
                StressPoint = AfterEquals(stressPt);
                SetMembers = new Dictionary<string, List<string>>();
                SetMembers["1"] = new List<string>();
                SetMembers["2"] = new List<string>();
                SetMembers["3"] = new List<string>();
                SetMembers["4"] = new List<string>();
            }

            /// <summary>
            /// Returns the text after the first '=', trimmed only at the end: "SET=WELD1" gives
            /// "WELD1". With no '=', or nothing after it, the input is returned unchanged, so ""
            /// stays "" and "SET=" stays "SET=".
            /// </summary>
            private string AfterEquals(string input)
            {
                int index = input.IndexOf('=');
                if ((index == -1) || (index + 1 >= input.Length))
                {
                    return input;
                }
                else
                {
                    return input.Substring(index + 1).TrimEnd();
                }
            }
            public string Name;
            public string HistogramOption;
            public string StressPoint;
            /// <summary>
            /// Keys are "1" to "4"; each list holds the element text of the node lines in the order
            /// they were read.
            /// </summary>
            public Dictionary<string, List<string>> SetMembers;
        }
    }

}
