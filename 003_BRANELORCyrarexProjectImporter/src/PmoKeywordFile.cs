using System;
using System.Collections.Generic;
using BRANELOR.Cyrarex.Core;
using System.Text.RegularExpressions;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// Handles project importing of Postmodal Keyword files (.PMO).
    /// </summary>
    public class PmoKeywordFile : KeywordFile
    {
        /// <summary>
        /// Dictionary that points keywords to the section they reside in.
        /// </summary>
        public static Dictionary<string, KeywordFileSectionSyntax> _syntax;

        //___________________________________________________CONSTRUCTORS

        /// <summary>
        /// Default static constructor.
        /// </summary>
        static PmoKeywordFile()
        {
            _syntax = GetSyntaxList("$MODES POSTPROCESSING");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileType">The FileType object to process.</param>
        /// <param name="importer">A reference to the Importer this FileType is a part of.</param>
        public PmoKeywordFile(FileType fileType, Importer importer) :
            base(fileType, importer)
        {
        }

        //___________________________________________________METHODS

        /// <summary>
        /// Processes the contents of the file for conversion.
        /// </summary>
        public override void Process()
        {
            // Remove "Mode Shape" keywords:
            FindAndProcessKeywords("*PLOT", RemoveShapeType);

            // Add restart:
            AddRestart("-kym");

            // Move Postmodal Keywords to appropriate places
            MoveKeywordsToCorrectSections(_syntax);
        }

        /// <summary>
        /// Special feature to remove "Mode Shape" option from *PLOT keywords in .pmo files.
        /// </summary>
        /// <param name="kw">Keyword to remove mode shape from: should be a plot keyword.</param>
        private void RemoveShapeType(Keyword kw)
        {
            // This requires leading whitespace before TYPE.
            Regex matcher = new Regex(@"^\s+TYPE\s*=\s*(?<type>.*)", RegexOptions.IgnoreCase);
            Match match;
            // The flag persists across lines, so every line after a matching TYPE=MODE SHAPE line
            // is removed as well, until another TYPE= line resets it.
            bool type = false;
            for (int i = 0; i < kw.LineCount(); i++)
            {
                match = matcher.Match(kw.GetLine(i));
                if (match.Success)
                {
                    type = match.Groups["type"].Value.StartsWith("MODE SHAPE", StringComparison.OrdinalIgnoreCase);
                }

                // if this is found, remove it.
                if (type)
                {
                    kw.RemoveLine(i);
                    // The loop counter steps back after a removal so that the line which shifted
                    // up is checked next.
                    i--;
                    LogManager.Add("Removed TYPE=MODE SHAPE from *PLOT keyword.");
                }
            }
        }
    }
}
