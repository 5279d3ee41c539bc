using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using BRANELOR.Cyrarex.Util;
using BRANELOR.Cyrarex.Util.IO;
using BRANELOR.Cyrarex.Core;
using BRANELOR.Cyrarex.Core.Utils;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    public class ClrKeywordFile : KeywordFile
    {
        /// <summary>
        /// Built once per class by the static constructor. It holds only $CLEAR, or is empty if
        /// GetSyntaxList finds no syntax for that name.
        /// </summary>
        static Dictionary<string, KeywordFileSectionSyntax> _syntax;
        static ClrKeywordFile()
        {
            _syntax = GetSyntaxList(new string[] {"$CLEAR"});
        }

        public ClrKeywordFile(FileType fileType, Importer importer)
            : base(fileType, importer)
        {
        }

        public override void Process()
        {
            MoveKeywordsToCorrectSections(_syntax);
        }

        /// <summary>
        /// Any exception is logged as an error message and gives false, including the one
        /// ElementAt(0) throws on an empty list or a failed file read. A failed conversion is
        /// reported without throwing.
        /// </summary>
        public override bool ReadAndProcess(IEnumerable<FileType> FileList)
        {
            List<string> FileLines = new List<string>();
            bool success = false;

            try
            {
                string fileName = FileList.ElementAt(0).FileHelper.FullPath;
                string[] lines = File.ReadAllLines(fileName);
                FileLines.AddRange(lines);

                // Convert from Version 7 to Version 8
                List<string> kw_lines = OldFormatToKeyword(FileLines);
                if (kw_lines == null)
                {
                    string msg = string.Format("The file \"{0}\" could not be converted because it was not in the expected format", fileName);
                    MessageManager.Add(MessageLevel.Error, msg);
                    success = false;
                }
                else
                {
                    // Read and Process run only after a successful conversion, and success stays
                    // false if either of them throws.
                    Read(kw_lines);
                    Process();
                    success = true;
                }
            }
            catch (Exception ex)
            {
                MessageManager.Add(MessageLevel.Error, ex.Message);
            }
            return success;
        }

        private List<string> OldFormatToKeyword(List<string> OldLines)
        {
            // Convert a Cyrarex Version 7 file to Version 8

            List<string> NewLines = new List<string>();

            // $CLEAR is emitted before any keyword, so every converted keyword is read into that
            // section and Process leaves it there.
            NewLines.Add("$CLEAR");

            // Check for  minumum number of lines
            if (OldLines.Count < 6)
                return null;

            // Add "*NAME"
            string name = null;
            if (OldLines.Count > 7 && (!string.IsNullOrEmpty(OldLines[6].Trim()) || !string.IsNullOrEmpty(OldLines[7].Trim())))
            {
                name = string.Format("{0}{1}{2}{3}", string.IsNullOrEmpty(OldLines[6].Trim()) ? "" : "Figure ",
                    OldLines[6], 
                    string.IsNullOrEmpty(OldLines[6].Trim()) || string.IsNullOrEmpty(OldLines[7].Trim()) ? "" : ": ",
                    OldLines[7]);
            }
            else if (!string.IsNullOrEmpty(OldLines[0].Trim()))
                name = OldLines[0];

            // With no usable name, the *NAME keyword is left out entirely.
            if (!string.IsNullOrEmpty(name))
            {
                NewLines.Add("*NAME");
                NewLines.Add(string.Format(" {0}", name));
            }

            // Add Database info
            int dbcount;
            string[] dblist;
            bool ret = true;

            ret = ProcessDatabaseLine(OldLines[1], out dbcount, out dblist);
            if (!ret)
                return null;

            NewLines.Add("*DATABASE");
            string temp;
            // Whenever ProcessDatabaseLine succeeds, dbcount is 1 or 2 and dblist holds that many
            // names.
            if (dbcount == 2)
                temp = string.Format(" DATABASE_1={0}, DATABASE_2={1}", dblist[0], dblist[1]);
            else
                temp = string.Format(" DATABASE_1={0}", dblist[0]);
            NewLines.Add(temp);

            // Add Analysis type
            ClrType type = ProcessTypeLine(OldLines[2]);
            if (type == ClrType.Unknown)
                return null;

            NewLines.Add("*ANALYSIS TYPE");
            // Unknown was rejected above, so one of the three cases always applies.
            switch (type)
            {
                case ClrType.Snapshot:
                    NewLines.Add(" TYPE=SNAPSHOT");
                    break;
                case ClrType.Timetrace:
                    NewLines.Add(" TYPE=TIMETRACE");
                    break;
                case ClrType.Statistics:
                    NewLines.Add(" TYPE=STATISTICS");
                    break;
            }

            string time, minDist, numPoints, odSet1, odSet2, firstElemSet1, lastElemSet1, firstElemSet2, lastElemSet2;
            ret = ProcessDataLines(type, OldLines[3], OldLines[4], OldLines[5],
                out time, out minDist, out numPoints, out odSet1, out odSet2, out firstElemSet1, out lastElemSet1, out firstElemSet2, out lastElemSet2);
            if (!ret)
                return null;

            // The data line is appended under the TYPE line of *ANALYSIS TYPE, and only timetrace
            // carries a minimum distance. For example, time 0.5, minDist 2 and numPoints 100 give
            // " 0.5, 2, 100", while a snapshot gives " 0.5, 100".
            if (type == ClrType.Timetrace)
                temp = string.Format(" {0}, {1}, {2}", time, minDist, numPoints);
            else
                temp = string.Format(" {0}, {1}", time, numPoints);
            NewLines.Add(temp);

            NewLines.Add("*ELEMENT SETS");
            string set1 = string.Format(" {0}, {1}, {2}", firstElemSet1, lastElemSet1, odSet1);
            string set2 = string.Format(" {0}, {1}, {2}", firstElemSet2, lastElemSet2, odSet2);
            NewLines.Add(set1);
            NewLines.Add(set2);
            return NewLines;
        }
        /// <summary>
        /// The patterns are not anchored at the end, so extra trailing tokens are ignored. A
        /// timetrace line with only four tokens fails MinDistPattern, and the caller then abandons
        /// the conversion.
        /// </summary>
        private bool ProcessDataLines(ClrType type, string line4, string line5, string line6,
            out string time, out string minDist, out string numPoints, out string odSet1, out string odSet2,
            out string firstElemSet1, out string lastElemSet1, out string firstElemSet2, out string lastElemSet2)
        {
            // line 4 format: <time> <minDist> <od1> <od2> <numPoints> or <time> <od1> <od2> <numPoints>
            // line 5 format: <first elem> <last elem>
            // line 6 format: <first elem> <last elem>

            Regex NoMinDistPattern = new Regex(@"\s*(?<time>[^\s]+)\s+(?<od1>[^\s]+)\s+(?<od2>[^\s]+)\s+(?<numpoints>[^\s]+)");
            Regex MinDistPattern = new Regex(@"\s*(?<time>[^\s]+)\s+(?<mindist>[^\s]+)\s+(?<od1>[^\s]+)\s+(?<od2>[^\s]+)\s+(?<numpoints>[^\s]+)");
            Regex ElemPattern = new Regex(@"\s*(?<firstelem>[^\s]+)\s+(?<lastelem>[^\s]+)");

            // Every out parameter must be assigned before any return, including the early false
            // returns.
            time = minDist = numPoints = odSet1 = odSet2 = firstElemSet1 = lastElemSet1 = firstElemSet2 = lastElemSet2 = "";

            Match match;
            // The same text splits differently by type. For example, "0.5 2 1 4 100" read as
            // timetrace gives time 0.5, minDist 2, od1 1, od2 4, numPoints 100. Read as a
            // snapshot, it gives time 0.5, od1 2, od2 1, numPoints 4.
            if (type == ClrType.Timetrace)
                match = MinDistPattern.Match(line4);
            else
                match = NoMinDistPattern.Match(line4);
            if (!match.Success)
                return false;

            time = match.Groups["time"].Value;
            // NoMinDistPattern has no mindist group, so for non-timetrace lines this reads as an
            // empty string.
            minDist = match.Groups["mindist"].Value;
            odSet1 = match.Groups["od1"].Value;
            odSet2 = match.Groups["od2"].Value;
            numPoints = match.Groups["numpoints"].Value;


            match = ElemPattern.Match(line5);
            if (!match.Success)
                return false;

            firstElemSet1 = match.Groups["firstelem"].Value;
            lastElemSet1 = match.Groups["lastelem"].Value;

            match = ElemPattern.Match(line6);
            if (!match.Success)
                return false;
            firstElemSet2 = match.Groups["firstelem"].Value;
            lastElemSet2 = match.Groups["lastelem"].Value;
            return true;
        }

        enum ClrType
        {
            Snapshot,
            Timetrace,
            Statistics,
            Unknown
        }

        /// <summary>
        /// Matching is a case-insensitive substring test, checked in the order snapshot, timetrace,
        /// envelope, so the first word found wins. An envelope line maps to Statistics, and a line
        /// with none of the three words gives Unknown.
        /// </summary>
        private ClrType ProcessTypeLine(string Line)
        {
            ClrType rt = ClrType.Unknown;
            Line = Line.ToUpper();

            if (Line.Contains("SNAPSHOT"))
                rt = ClrType.Snapshot;
            else if (Line.Contains("TIMETRACE"))
                rt = ClrType.Timetrace;
            else if (Line.Contains("ENVELOPE"))
                rt = ClrType.Statistics;
            return rt;

        }

        private static bool ProcessDatabaseLine(string Line, out int NumDb, out string[] DbNames)
        {
            // Line formats:
            //   2 "D2" "D3"
            //   2 D2 "D3"
            //   2 "D2" D3
            //   2 D2 D3
            //   1 "D2"
            //   1 D2

            NumDb = 0;
            DbNames = null;

            Regex[] reList = new Regex[6];
            reList[0] = new Regex(@"\s*2\s*""(?<db1>[^""]+)""\s+""(?<db2>[^""]+)""");
            reList[1] = new Regex(@"\s*2\s*(?<db1>[^\s]+)\s+""(?<db2>[^""]+)""");
            reList[2] = new Regex(@"\s*2\s*""(?<db1>[^""]+)""\s+(?<db2>[^\s]+)");
            reList[3] = new Regex(@"\s*2\s*(?<db1>[^\s]+)\s+(?<db2>[^\s]+)");
            reList[4] = new Regex(@"\s*1\s*""(?<db1>[^""]+)""");
            reList[5] = new Regex(@"\s*1\s*(?<db1>[^\s]+)");
            // Quoted forms are tried before bare ones, and two-database forms before single ones,
            // so the first pattern that matches decides. For example, 2 D2 D3 has no quotes, so it
            // fails patterns 0 to 2 and matches pattern 3, giving D2 and D3.
            for (int i = 0; i < 6; i++)
            {
                Match match = reList[i].Match(Line);
                if (match.Success)
                {
                    string name = match.Groups["db1"].Value;
                    // Indices 4 and 5 are the single-database patterns, which have no db2 group.
                    if (i>3)
                    {
                        NumDb = 1;
                        DbNames = new string[1];
                        DbNames[0] = name;
                    }
                    else
                    {
                        string name2 = match.Groups["db2"].Value;
                        NumDb = 2;
                        DbNames = new string[2];
                        DbNames[0] = name;
                        DbNames[1] = name2;
                    }
                    return true;
                }
            }
            return false;
        }


    }
}
