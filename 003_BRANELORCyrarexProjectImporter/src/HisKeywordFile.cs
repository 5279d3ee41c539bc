/*
 * Joins every listed file, in list order, into one stream of keyword lines and parses it with the
 * shared KeywordFile logic, regrouping keywords against the $HISTOGRAM syntax only. A file with a
 * .FIL extension is rewritten on the way into a *SEASTATE FILES keyword, and any other file is
 * added as it stands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BRANELOR.Cyrarex.Util;
using BRANELOR.Cyrarex.Util.IO;
using BRANELOR.Cyrarex.Core;
using BRANELOR.Cyrarex.Core.Utils;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    public class HisKeywordFile : KeywordFile
    {
        static Dictionary<string, KeywordFileSectionSyntax> _syntax;
        static HisKeywordFile()
        {
            _syntax = GetSyntaxList(new string[] { "$HISTOGRAM" });
        }

        public HisKeywordFile(FileType fileType, Importer importer)
            : base(fileType, importer)
        {

        }

        public override void Process()
        {
            MoveKeywordsToCorrectSections(_syntax);
        }

        public override bool ReadAndProcess(IEnumerable<FileType> FileList)
        {
            List<string> FileLines = new List<string>();
            bool success = false;

            try
            {
                foreach (FileType ft in FileList)
                {
                    string[] lines = File.ReadAllLines(ft.FileHelper.FullPath);
                    if (ft.FileHelper.ExtensionEquals(@".FIL"))
                    {
                        // Add the Seastate header
                        FileLines.Add(@"*SEASTATE FILES");
                        bool IsFile = true;
                        // Lines alternate, starting with a file name. For example, a.sea followed
                        // by 40 become FILE="a.sea" and PERCENT=40. Blank lines also flip the
                        // alternation.
                        foreach (string l in lines)
                        {
                            if (IsFile)
                                FileLines.Add(@" FILE=""" + CommonOperations.StripQuotes(l, true) + @"""");
                            else
                                FileLines.Add(@" PERCENT=" + l.Trim());
                            IsFile = !IsFile;
                        }
                    }
                    else
                        FileLines.AddRange(lines);
                }
                Read(FileLines);
                Process();
                success = true;
            }
            catch
            { }
            return success;
        }
    }
}
