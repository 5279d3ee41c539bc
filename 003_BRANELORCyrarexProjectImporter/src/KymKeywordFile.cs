/*
 * Adapts a modes keyword file. Process renames each keyword found as *DISPLACED to *RESTART, then
 * has the base class sort keywords into sections using a syntax table that is built once for
 * $MODES.
 */
using System.Collections.Generic;
using BRANELOR.Cyrarex.Core;
using BRANELOR.Cyrarex.Util.IO;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    public class KymKeywordFile : KeywordFile
    {
        private static Dictionary<string, KeywordFileSectionSyntax> _syntax = GetSyntaxList(new string[] {"$MODES"});

        public KymKeywordFile(FileType fileType, Importer importer)
            : base(fileType, importer)
        {}

        public override void Process()
        {
            RenameDisplacedKeyword();
            MoveKeywordsToCorrectSections(_syntax);
        }

        private void RenameDisplacedKeyword()
        {
            List<Keyword> kws = FindKeywords("*DISPLACED");
            foreach (Keyword kw in kws)
                kw.Rename("*RESTART");

            // Logged once for the file, however many keywords were renamed.
            if (kws.Count > 0)
                LogManager.Add("Renamed *DISPLACED to *RESTART.");
        }

    }
}
