/*
 * Rewrites a loaded keyword file in place so that its keywords follow the Version 8 layout, by
 * renaming, splitting, merging, moving and commenting out keywords and their data lines. Process
 * is the single entry point and runs a fixed sequence. It collects element sets and node
 * coordinates into per-instance lists, gathers and copies the files that keywords refer to, and
 * then applies per-keyword transforms. Next it moves keywords into the sections given by the
 * shared static syntax table, and runs the transforms that search a named section. It finishes by
 * folding obsolete element keywords out of the $OBSOLETE section. Most transforms walk content
 * lines with NextContentLineAfter, edit them through SetLine, InsertLine and RemoveLine, append
 * any new keyword to the first section, and log what changed.
 */
using BRANELOR.Cyrarex.Core;
using BRANELOR.Cyrarex.Util;
using BRANELOR.Cyrarex.RKSolver;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// Keyword-file handler whose per-instance state is two lists, filled at the start of Process
    /// and read by later steps. ProcessDatabaseElements reads the element sets to avoid set-name
    /// clashes, and UpdatePYKeywords reads the node coordinates to turn node references into
    /// depths.
    /// </summary>
    public class KeyKeywordFile : KeywordFile
    {
        #region Private Data Structures
        /// <summary>
        /// A numbered point with coordinates, built either from an explicit *NODE line or by
        /// interpolating between two explicit nodes of a GEN= line.
        /// </summary>
        private class NodeDef
        {
            /// <summary>
            /// Two points closer than this distance in model units count as the same location; for
            /// example, points 0.006 apart match and points exactly 0.01 apart do not, because the
            /// comparison is strict.
            /// </summary>
            private const double _locationTol = 0.01;

            public int Number;
            public double X;
            public double Y;
            public double Z;

            public NodeDef(int num, double x, double y, double z)
            {
                this.Number = num;
                this.X = x;
                this.Y = y;
                this.Z = z;
            }

            /// <summary>
            /// Compares by Euclidean distance; for example, a node at (0,0,0) and a query at
            /// (0.005,0.005,0.005) are sqrt(3 × 0.000025) ≈ 0.0087 apart, which is under the
            /// tolerance, so this returns true.
            /// </summary>
            public bool LocatedAt(double x, double y, double z)
            {
                double distance = Math.Sqrt(Math.Pow(X - x, 2) + Math.Pow(Y - y, 2) + Math.Pow(Z - z, 2));
                return distance < _locationTol;
            }
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Element set definitions read from every *ELEMENT SETS keyword by BuildSetDefinitions
        /// before any keyword is rewritten; ProcessDatabaseElements checks new set names against it
        /// so that an automatic set does not reuse an existing name.
        /// </summary>
        private List<SetDef> _elementSetDefs;
        /// <summary>
        /// Explicit node coordinates first, then interpolated ones appended in GEN-line order; a
        /// number can occur more than once, and List.Find returns the earliest entry, so an
        /// explicit definition wins over a later interpolated one with the same number.
        /// </summary>
        private List<NodeDef> _nodeDefinitions;

        /// <summary>
        /// Syntax descriptions keyed by section name, built once by the static constructor and
        /// shared by all instances; MoveKeywordsToCorrectSections uses it to decide which section
        /// each keyword belongs in.
        /// </summary>
        private static Dictionary<string, KeywordFileSectionSyntax> _syntax;
        #endregion

        #region Static Constructor
        /// <summary>
        /// Maps the upper-cased TYPE= value from an old *WAVE keyword to the name of the new
        /// keyword that receives its lines; TransformWaveKeywords looks every collected type up
        /// with the indexer, so each type key it meets, apart from SELECTED-FREQUENCIES, has to be
        /// listed here.
        /// </summary>
        private static Dictionary<string, string> _waveTypeMap = new Dictionary<string, string>
        {
            {"REGULAR", "*WAVE-REGULAR"},
            {"STOKES", "*WAVE-STOKES"},
            {"DEAN", "*WAVE-DEANS"},
            {"PIERSON-MOSKOWITZ", "*WAVE-PIERSON-MOSKOWITZ"},
            {"JONSWAP", "*WAVE-JONSWAP"},
            {"OCHI-HUBBLE", "*WAVE-OCHI-HUBBLE"},
            {"TORSETHAUGEN", "*WAVE-TORSETHAUGEN"},
            {"USER", "*WAVE-USER-DEFINED"},
            {"HISTORY", "*WAVE-TIME-HISTORY"}
        };

        /// <summary>
        /// Runs once before the type is first used, so every instance shares one syntax table; the
        /// extra $OBSOLETE entry gives obsolete keywords a section to be moved into, where
        /// ProcessObsoleteKeywords later finds them.
        /// </summary>
        static KeyKeywordFile()
        {
            // Load the syntax lists from the schema files
            _syntax = KeywordFile.GetSyntaxList("$PREPROCESSOR", "$MODEL", "$LOAD CASE");

            // The obsolete-keyword syntax is read from an embedded resource addressed by its full
            // manifest name, so renaming the namespace or the resource file changes this string.
            KeywordFileSectionSyntax ks = KeywordFile.LoadLocalSyntax("BRANELOR.Cyrarex.ProjectImporter.ObsoleteKeywords.KeyObsoleteKeywordSyntax.xml");
            _syntax["$OBSOLETE"] = ks;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The base class keeps the file type and importer; both lists start empty and are only
        /// filled when Process runs.
        /// </summary>
        public KeyKeywordFile(FileType fileType, Importer importer) : base(fileType, importer)
        {
            _elementSetDefs = new List<SetDef>();
            _nodeDefinitions = new List<NodeDef>();
        }
        #endregion

        #region Implementation
        /// <summary>
        /// The order of the steps matters: the set and node lists must exist before later steps
        /// read them, associated files are copied before any line they are found in is rewritten,
        /// and section-scoped updates run only after keywords have been moved into their sections.
        /// </summary>
        public override void Process()
        {
            // Read once before any rewriting and passed to UpdateRestartKeyword and
            // UpdateTolerance, which format their lines differently for frequency-domain and
            // time-domain files.
            bool isFrequencyDomain = IsFrequencyDomain();

            // A few of these methods use the element set information, thus it's worth doing this here at the start
            BuildSetDefinitions();

            // Found that wave loads are node specific and since sometimes GEN keywords are used to describe blocks 
            // of connectors in a very regular order this makes it hard to substitute nodeID into spreadsheets. 
            // Solution: Keep track of all the connector positions as you read this so you can compare any location 
            // specific user written loading that comes along later and identify which node it corresponds to.
            DetermineNodeLocations();

            // Find all associated files mentioned in the keyword file, so we can copy them all in the later some
            // parts of this method 
            List<string> associatedFiles = new List<string>();
            // Each scan adds the values that follow the given parameter tag under the given
            // keyword to one shared list; this has to happen before TransformIncludes,
            // TransformLoad and TransformBoundary rewrite the FILE= and USER= lines these scans
            // look for.
            ScanForAssociatedFiles("*INCLUDE", "FILE=", associatedFiles);
            ScanForAssociatedFiles("*WAMIT", "FILE=", associatedFiles);
            ScanForAssociatedFiles("*BOUNDARY", "USER=", associatedFiles);
            ScanForAssociatedFiles("*CURRENT", "USER=", associatedFiles);
            ScanForAssociatedFiles("*DRIFT", "FILE=", associatedFiles);
            ScanForAssociatedFiles("*LOAD", "USER=", associatedFiles);
            ScanForAssociatedFiles("*VESSEL TIMETRACE", "FILE=", associatedFiles);
            ScanForAssociatedFiles("*VIV DRAG", "FILE=", associatedFiles);
            ScanForAssociatedFiles("*WAVE", "FILE=", associatedFiles);
            // Copies every file gathered above in one pass, after all scans and before the first
            // line is changed.
            CopyAssociatedFiles(associatedFiles);

            // Now that we've copied all the files, now we can change the actual file
            UpdateFBMVKeywords();
            UpdateSlugKeywords();
            // Must run before UpdateGuideKeywords and ProcessObsoleteKeywords, which both look for
            // the renamed *GUIDE keyword.
            UpdateOldKeywordNames();
            // Splits each old *WAVE keyword into type-specific wave keywords plus an optional
            // *WAVE-GENERAL, all appended to the first section.
            TransformWaveKeywords();
            TransformIncludes();
            TransformLoad();
            TransformBoundary();
            // FindAndProcessKeywords applies the given method to each *PIP CONNECTION keyword in
            // turn; the call on the next line does the same for *CABLE.
            FindAndProcessKeywords("*PIP CONNECTION", TransformPipConnection);
            FindAndProcessKeywords("*CABLE", UpdateCableKeyword);
            UpdateArticulationKeywords();
            UpdateDampingKeywords();
            // Rebuilds the *RESTART data line, keeping only LAST= in frequency-domain files.
            UpdateRestartKeyword(isFrequencyDomain);
            UpdateHydrodynamicSetsKeywords();
            UpdateDatabaseKeywords();

            // Places keywords in the sections named by the syntax table; the calls below pass a
            // section name to FindKeywords, so they only see keywords that have already been moved
            // there.
            MoveKeywordsToCorrectSections(_syntax);

            UpdatePrintKeywords();
            UpdateVesselVelocityKeywords();
            UpdateInternalFluid();
            UpdatePoissonKeywords();
            UpdatePYKeywords();
            // Truncates the tolerance values and adds an ANALYSIS= line whose value depends on the
            // analysis type found at the start.
            UpdateTolerance(isFrequencyDomain);
            UpdateTimetraceKeywords();
            UpdateCurrentKeywords();
            UpdateTimeSteppingKeywords();
            UpdateGeometricSets();
            UpdateBendingHysteresis();
            UpdatePointBuoyKeywords();
            UpdateGuideKeywords();

            // These are some of the more complicated keyword processing - it's best to have this one last so we know
            // what all the sections and keywords are exactly
            ProcessObsoleteKeywords();
        }

        /// <summary>
        /// Looks only at the first *ANALYSIS TYPE keyword and its first content line, and reports
        /// frequency domain when that line contains FREQUENCY in any letter case; a missing keyword
        /// or an empty body gives false.
        /// </summary>
        private bool IsFrequencyDomain()
        {
            // Returns false straight away when the file has no *ANALYSIS TYPE keyword.
            List<Keyword> analyTypeKeywords = FindKeywords("*ANALYSIS TYPE");
            if (analyTypeKeywords.Count < 1)
                return false;

            Keyword analyTypeKeyword = analyTypeKeywords[0];
            if (analyTypeKeyword.LineCount() > 1) // Make sure there are enough lines in the keyword
            {
                // NextContentLineAfter returns -1 when no content line follows, which is treated
                // as not frequency domain.
                int lineIndex = analyTypeKeyword.NextContentLineAfter(0);
                if (lineIndex == -1)
                    return false;

                string analyTypeLine = analyTypeKeyword.GetLine(lineIndex);

                // A substring test, so any wording such as " FREQUENCY DOMAIN" or " frequency"
                // counts.
                if (analyTypeLine.ToUpper().Contains("FREQUENCY"))
                {
                    LogManager.Add("File is Frequency Domain Analysis.");
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Scan *ELEMENT SETS to make a list of all the element sets
        /// </summary>
        private void BuildSetDefinitions()
        {
            // Each *ELEMENT SETS keyword is read on its own, so a set opened in one keyword never
            // collects lines from the next.
            List<Keyword> allElementSets = FindKeywords("*ELEMENT SETS");

            // Marks GEN= as a generator tag for the list splitter; the code below expects the
            // first item of a generator line to keep its GEN= prefix.
            Dictionary<string, DataLineParser.TagType> tags = new Dictionary<string, DataLineParser.TagType>();
            tags["GEN="] = DataLineParser.TagType.Generator;

            foreach (Keyword kw in allElementSets)
            {
                SetDef currSet = null;
                // Starts at 1 so the keyword header line is never parsed as set data.
                for (int i = 1; i < kw.LineCount(); ++i)
                {
                    string line = kw.GetLine(i).Trim();
                    string trimmedLine = line.Trim();
                    // A SET= line opens a new set named by the trimmed text after SET=; data lines
                    // before the first SET= in a keyword are ignored because currSet is still
                    // null.
                    if (trimmedLine.StartsWith("SET=", StringComparison.OrdinalIgnoreCase))
                    {
                        currSet = new SetDef(trimmedLine.Substring("SET=".Length).Trim());
                        _elementSetDefs.Add(currSet);
                    }
                    else if (currSet != null)
                    {
                        string[] items = DataLineParser.UseParserToSplitSimpleList(line, tags, false);
                        int num = items.Count();
                        // A generator line adds a numeric range rather than single members; the
                        // prefix is cut off, so the items GEN=10, 20, 2 become Add("10", "20",
                        // "2").
                        if (items[0].StartsWith("GEN=", StringComparison.OrdinalIgnoreCase))
                        {
                            // A GEN= line with nothing after the start value cannot describe a
                            // range and is skipped.
                            if (num < 2) // Not even enough information right
                                continue;

                            // Two values give start and end only; three or more pass the third as
                            // well, and any further values are ignored.
                            if (num == 2)
                                currSet.Add(items[0].Substring("GEN=".Length), items[1]);
                            else
                                currSet.Add(items[0].Substring("GEN=".Length), items[1], items[2]);
                        }
                        else
                        {
                            // A plain data line adds each listed item as a member of the current
                            // set.
                            foreach (string s in items)
                                currSet.Add(s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds all the node locations that are explicitly mentioned in GEN statements. This allows us to find 
        /// locations for GEN statements, and any location specific user written loadings that refer to positions 
        /// within the spans. 
        /// </summary>
        private void DetermineNodeLocations()
        {
            // Matches an indented node line made of a node number and X and Y, with an optional Z,
            // separated by commas or spaces, where each coordinate may have a sign, a decimal part
            // and an exponent; for example " 5, 0.0, -12.5" matches with an empty Z group.
            Regex nodeLocationPattern = new Regex(@"^\s+(?<NodeNum>[0-9]+)(\s*,?\s*)(?<XPos>[+-]?[0-9]+\.?[0-9]*(E[+-]?[0-9]+\.?[0-9]*)?)" +
                @"(\s*,?\s*)(?<YPos>[+-]?[0-9]+\.?[0-9]*(E[+-]?[0-9]+\.?[0-9]*)?)((\s*,?\s*)(?<ZPos>[+-]?[0-9]+\.?[0-9]*(E[+-]?[0-9]+\.?[0-9]*)?)" +
                @")?\s*$", RegexOptions.IgnoreCase);

            // Matches an indented GEN= line with whole-number start and end nodes and an optional
            // increment, such as " GEN=1, 10, 3".
            Regex genLineLocationPattern = new Regex(@"^\s+GEN=\s*(?<GenStart>[0-9]+)(\s*,?\s*)(?<GenEnd>[0-9]+)" +
                @"((\s*,?\s*)(?<Increment>[0-9]+))?\s*$", RegexOptions.IgnoreCase);

            // Matches from all *NODE keywords are gathered before any interpolation, so a GEN=
            // line can use end nodes that are defined later in the file or in another *NODE
            // keyword.
            List<Match> nodeLocationLines = new List<Match>();
            List<Match> genLocationLines = new List<Match>();

            // Start by finding all the lines which define node locations
            List<Keyword> nodeKeywords = FindKeywords("*NODE");
            // Walks only the content lines of each *NODE keyword; lines that match neither pattern
            // are dropped from this scan without notice.
            foreach (Keyword kw in nodeKeywords)
            {
                // Next content line after line 0 - we don't expect any content on the opening line
                int lineIndex = kw.NextContentLineAfter(0);

                while (lineIndex != -1)
                {
                    string line = kw.GetLine(lineIndex);
                    Match nodeMatch = nodeLocationPattern.Match(line);
                    Match genMatch = genLineLocationPattern.Match(line);

                    // The node pattern is tried first; the GEN pattern only matters for lines that
                    // do not start with a number after the indent.
                    if (nodeMatch.Success)
                        nodeLocationLines.Add(nodeMatch);
                    else if (genMatch.Success)
                        genLocationLines.Add(genMatch);

                    lineIndex = kw.NextContentLineAfter(lineIndex);
                }
            }

            // Fill node location dictionary with the explicit ones we found first
            foreach (Match nodeMatch in nodeLocationLines)
            {
                int nodeNum;
                double nodeX = 0.0;
                double nodeY = 0.0;

                // A line whose fields fail to parse is skipped without adding a node; this can
                // only happen for values outside the range of the target type, because the regex
                // has already checked their shape.
                if (!int.TryParse(nodeMatch.Groups["NodeNum"].Value, out nodeNum))
                    continue;

                if (!branelorDoubleParser.TryParse(nodeMatch.Groups["XPos"].Value, out nodeX))
                    continue;

                if (!branelorDoubleParser.TryParse(nodeMatch.Groups["YPos"].Value, out nodeY))
                    continue;

                double nodeZ = 0.0;
                // A node written with only X and Y is placed at Z = 0.
                if (nodeMatch.Groups["ZPos"].Value.Length > 0)
                {
                    if (!branelorDoubleParser.TryParse(nodeMatch.Groups["ZPos"].Value, out nodeZ))
                        continue;
                }

                NodeDef newNode = new NodeDef(nodeNum, nodeX, nodeY, nodeZ);
                _nodeDefinitions.Add(newNode);
            }

            // Now apply the GEN statements, so that we have node locations in all cases (or at least, where GEN is
            // used to define connector locations).
            foreach (Match genMatch in genLocationLines)
            {
                int genStart;
                int genEnd;
                if (!int.TryParse(genMatch.Groups["GenStart"].Value, out genStart))
                    continue;

                if (!int.TryParse(genMatch.Groups["GenEnd"].Value, out genEnd))
                    continue;

                // Without an explicit increment the step is +1 towards a larger end node and -1
                // towards a smaller one.
                int increment = genStart < genEnd ? 1 : -1; // Default to an increasing sequence
                if (genMatch.Groups["Increment"].Value.Length > 0)
                {
                    if (!int.TryParse(genMatch.Groups["Increment"].Value, out increment))
                        continue;
                }

                // Ranges that use node numbers below 1, that start and end on the same node, or
                // whose increment points away from the end node are skipped; since the regex
                // accepts no minus sign, any range that runs downwards without an explicit
                // increment is dropped here.
                if (genStart < 1 || genEnd < 1)
                    continue;

                if (genStart == genEnd)
                    continue;

                if (genStart < genEnd && increment < 1)
                    continue;

                if (genStart > genEnd && increment > -1)
                    continue;

                // OK - now use the start and end nodes to interpolate it
                // First, find them in the node list
                NodeDef startNode = _nodeDefinitions.Find(delegate(NodeDef p) { return p.Number == genStart; });
                // Both ends must already be in the list; nodes interpolated by earlier GEN lines
                // count, because they were appended before this line is handled.
                NodeDef endNode = _nodeDefinitions.Find(delegate(NodeDef p) { return p.Number == genEnd; });

                // Need both, or can't interpolate
                if (startNode == null || endNode == null)
                    continue;

                // Now work out how many spaces there are between these nodes
                int numOfSpaces = (genEnd - genStart) / increment;
                // Counts the interior nodes; for GEN=1, 5 with step 1, (5 - 1) / 1 = 4 and 1 + 4
                // reaches 5, so this drops to 3 and nodes 2, 3 and 4 are made; for GEN=1, 10, 4, 9
                // / 4 = 2 and 1 + 8 = 9 stays below 10, so nodes 5 and 9 are made.
                if (genStart + (numOfSpaces * increment) >= genEnd)
                    numOfSpaces--;

                // OK, time to interpolate
                double xStep = (endNode.X - startNode.X) / (numOfSpaces + 1);
                double yStep = (endNode.Y - startNode.Y) / (numOfSpaces + 1);
                double zStep = (endNode.Z - startNode.Z) / (numOfSpaces + 1);

                // Each interior node sits at an equal fraction of the straight line between the
                // end nodes, the step being the full span divided by interior count + 1; in the
                // GEN=1, 5 case nodes 2, 3 and 4 lie at 1/4, 2/4 and 3/4 of the way.
                for (int i = 1; i <= numOfSpaces; i++)
                {
                    // Numbers count from the start node by the step, so GEN=10, 1 with the default
                    // step -1 makes nodes 9 down to 2.
                    int num = genStart + (increment * i);

                    double x = startNode.X + (xStep * i);
                    double y = startNode.Y + (yStep * i);
                    double z = startNode.Z + (zStep * i);

                    NodeDef interpolatedNode = new NodeDef(num, x, y, z);
                    _nodeDefinitions.Add(interpolatedNode);
                }
            }
        }
        
        /// <summary>
        /// Removes every indented INCREMENTS= line from a *CABLE keyword whatever its value.
        /// </summary>
        private void UpdateCableKeyword(Keyword kw)
        {
            Regex pattern = new Regex(@"^\s+INCREMENTS\s*=\s*.*$", RegexOptions.IgnoreCase);

            // Walks from the last line back to the first, so removing a line does not shift the
            // lines still to be checked.
            for (int i = kw.LineCount() - 1; i >= 0; --i)
            {
                if (pattern.IsMatch(kw.GetLine(i)))
                    kw.RemoveLine(i);
            }
        }
        
        /// <summary>
        /// Replaces each *ARTICULATION keyword with a *HINGE keyword and/or a *FLEX JOINT keyword
        /// built from its data lines and appended to the first section, then removes the original.
        /// A data line is an element number and a compliance value; data lines that do not parse
        /// are lost with the removed keyword.
        /// </summary>
        private void UpdateArticulationKeywords()
        {
            KeywordFileSection section = Sections[0];
            List<Keyword> articulationKeywords = FindKeywords("*ARTICULATION");

            Keyword flexJointsKeyword, hingesKeyword;
            bool addedFlexKeyword = false;
            bool addedHingeKeyword = false;

            // Find articulations
            foreach (Keyword kw in articulationKeywords)
            {
                // Reset for each *ARTICULATION keyword, so each one produces its own new keywords
                // rather than sharing them.
                flexJointsKeyword = null;
                hingesKeyword = null;

                for (int i = 0; i < kw.LineCount(); ++i)
                {
                    string line = kw.GetLine(i);

                    // Skips the keyword header and any other line starting with an asterisk.
                    if (line.StartsWith("*"))
                        continue;

                    string[] items = DataLineParser.UseParserToSplitSimpleList(line, false);

                    int num;
                    double torCompl = 0.0;

                    // Needs at least an integer element number followed by a numeric compliance;
                    // any further items are ignored.
                    if (items.Length >= 2 && int.TryParse(items[0].Trim(), out num) && branelorDoubleParser.TryParse(items[1].Trim(), out torCompl))
                    {
                        // A compliance of at most 1e-4, including zero or a negative value, is
                        // treated as a pinned hinge; for example " 12, 0.00005" adds " 12" to
                        // *HINGE.
                        if (torCompl <= 1e-4)
                        {
                            if (hingesKeyword == null)
                                hingesKeyword = new Keyword("*HINGE");

                            hingesKeyword.Add(" " + num.ToString());
                        }
                        else
                        {
                            if (flexJointsKeyword == null)
                                flexJointsKeyword = new Keyword("*FLEX JOINT");

                            // A larger compliance becomes a four-line linear flex joint entry; for
                            // example " 12, 0.5" gives ELEMENT=12, then 0, 0, then TYPE=LINEAR,
                            // then the compliance written in standard number format.
                            flexJointsKeyword.Add(String.Format(" ELEMENT={0}", num));
                            flexJointsKeyword.Add(" 0, 0");
                            flexJointsKeyword.Add(" TYPE=LINEAR");
                            flexJointsKeyword.Add(" " + branelorNumberToStringHandler.ToStringStandard(torCompl));
                        }
                    }
                }

                if (flexJointsKeyword != null)
                {
                    section.Add(flexJointsKeyword);
                    addedFlexKeyword = true;
                }

                if (hingesKeyword != null)
                {
                    section.Add(hingesKeyword);
                    addedHingeKeyword = true;
                }

                RemoveKeyword(kw);
            }

            // The summary is logged once for all articulation keywords and names only the keyword
            // kinds actually produced.
            if (articulationKeywords.Count > 0)
            {
                LogManager.Add("*ARTICULATION is obsolete. Converting to Cyrarex Version 8 keywords.");
                if (addedHingeKeyword)
                    LogManager.Add("- Keyword *HINGE added.");
                if (addedFlexKeyword)
                    LogManager.Add("- Keyword *FLEX JOINT added.");
                LogManager.Add("*ARTICULATION keyword removed.");
            }
        }

        /// <summary>
        /// The keyword lists are all captured before any rename, so the FB variants renamed below
        /// do not also receive the MOORED VESSEL line meant for the plain keywords.
        /// </summary>
        private void UpdateFBMVKeywords()
        {
            List<Keyword> windKeywords = FindKeywords("*WIND COEFF");
            List<Keyword> fbWindKeywords = FindKeywords("*WIND COEFF FB");
            List<Keyword> currentKeywords = FindKeywords("*CURRENT COEFF");
            List<Keyword> fbCurrentKeywords = FindKeywords("*CURRENT COEFF FB");
            List<Keyword> qtfKeywords = FindKeywords("*QTF");
            List<Keyword> fbQtfKeywords = FindKeywords("*QTF FB");

            foreach (Keyword kw in windKeywords)
            {
                // Inserted at index 1, just below the header, so it becomes the first content line
                // of each plain wind, current and QTF coefficient keyword.
                kw.InsertLine(1, " MOORED VESSEL");
            }

            foreach (Keyword kw in fbWindKeywords)
            {
                kw.Rename("*WIND COEFF");
            }

            foreach (Keyword kw in currentKeywords)
            {
                kw.InsertLine(1, " MOORED VESSEL");
            }

            foreach (Keyword kw in fbCurrentKeywords)
            {
                kw.Rename("*CURRENT COEFF");
            }

            foreach (Keyword kw in qtfKeywords)
            {
                kw.InsertLine(1, " MOORED VESSEL");
            }

            foreach (Keyword kw in fbQtfKeywords)
            {
                kw.Rename("*QTF");
            }
        }

        /// <summary>
        /// Renames *SLUG to *SLUGS and rewrites the one data line that directly follows each SET=
        /// line, dropping its first item; for example " 1, 0.5, 2.0" becomes " 0.5, 2.0".
        /// </summary>
        private void UpdateSlugKeywords()
        {
            List<Keyword> slugKeywords = FindKeywords("*SLUG");

            // Rename and reformat for Cyrarex Version 8
            foreach (Keyword kw in slugKeywords)
            {
                kw.Rename("*SLUGS");

                // A keyword with only its header is renamed but has no data to reshape.
                if (kw.LineCount() < 2)
                    continue;

                bool nextIsVals = false;
                for (int i = 1; i < kw.LineCount(); ++i)
                {
                    string line = kw.GetLine(i).Trim();
                    string trimmedLine = line.Trim();
                    if (trimmedLine.StartsWith("SET=", StringComparison.OrdinalIgnoreCase))
                    {
                        nextIsVals = true;
                    }
                    else
                    {
                        if (nextIsVals)
                        {
                            string[] items = DataLineParser.UseParserToSplitSimpleList(line, false);
                            int num = items.Count();
                            // A data line with fewer than two items would be left empty, so it is
                            // kept as it is.
                            if (num < 2)
                                continue;

                            StringBuilder sb = new StringBuilder();
                            sb.Append(" ");
                            sb.Append(items[1]);
                            for (int j = 2; j < num; ++j)
                            {
                                sb.Append(", ");
                                sb.Append(items[j]);
                            }

                            kw.SetLine(i, sb.ToString());
                        }
                        // Only the first line after a SET= line is rewritten; later lines keep
                        // their first item until the next SET= line.
                        nextIsVals = false;
                    }
                }
            }

            // The message is logged once if any *SLUG keyword was found, whether or not a data
            // line was changed.
            if (slugKeywords.Count > 0)
                LogManager.Add("Converted *SLUG keyword to Cyrarex Version 8 format.");
        }

        private void UpdateOldKeywordNames()
        {
            // Lookup ignores letter case, so *guide surface is renamed as well; more plain renames
            // can be added to this table.
            Dictionary<string, string> oldToNew = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool renamedSomething = false;

            oldToNew["*GUIDE SURFACE"] = "*GUIDE";

            // Renaming while walking the section lists is possible because Rename changes the name
            // of a keyword and not its place in a section.
            foreach (KeywordFileSection section in Sections)
            {
                foreach (Keyword kw in section.Keywords)
                {
                    if (oldToNew.ContainsKey(kw.Name))
                    {
                        kw.Rename(oldToNew[kw.Name]);
                        renamedSomething = true;
                    }
                }
            }

            if (renamedSomething)
                LogManager.Add("Renamed keywords with no format change.");
        }

        /// <summary>
        /// *DAMPING lines carry TYPE= lines that are moved to come before each group, while
        /// *DAMPING RATIO lines do not, which is what the flag passed to the overload controls.
        /// </summary>
        private void UpdateDampingKeywords()
        {
            // *DAMPING - where cyrarexs weren't being rigorous about equals
            // *DAMPING RATIO - where cyrarexs weren't being rigorous about colons

            List<Keyword> dampingKeywords = FindKeywords("*DAMPING");
            List<Keyword> dampingRatioKeywords = FindKeywords("*DAMPING RATIO");

            UpdateDampingKeywords(dampingKeywords, true);
            UpdateDampingKeywords(dampingRatioKeywords, false);

            if (dampingKeywords.Count + dampingRatioKeywords.Count > 0)
                LogManager.Add("Converted *DAMPING and *DAMPING RATIO keywords to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// Walks the content lines as groups. A SET= line is remembered by index, an OPTION= line
        /// is passed to SetDampingFormulation and deleted, and a TYPE= line is saved and deleted.
        /// Any other line is a data line that closes the group: the saved TYPE line and a SET=ALL
        /// default are inserted above it where needed and the remembered values reset. For example
        /// SET=A, TYPE=X, then a data line becomes TYPE=X, SET=A, data line.
        /// </summary>
        private void UpdateDampingKeywords(List<Keyword> dampingKeywords, bool keywordHasTypeEquals)
        {
            foreach (Keyword kw in dampingKeywords)
            {
                int nextContentLineIndex = kw.NextContentLineAfter(0);

                int lineWithSet = -1;
                // The TYPE line that is inserted when a group has no TYPE= line of its own.
                string saveTypeLine = " TYPE=STANDARD";
                while (nextContentLineIndex != -1)
                {
                    string line = kw.GetLine(nextContentLineIndex);
                    string trimmedLine = line.Trim();

                    if (trimmedLine.StartsWith("SET=", StringComparison.OrdinalIgnoreCase))
                    {
                        lineWithSet = nextContentLineIndex;
                    }
                    else if (trimmedLine.StartsWith("OPTION=", StringComparison.OrdinalIgnoreCase))
                    {
                        // Damping Formulation - store this value, potentially create new keyword
                        SetDampingFormulation(line);

                        // Remove the now irrelevant keyword and fix the nextContentLine index (this line fixes backwards
                        // because the current line is gone so next content line index should point to just the line or
                        // keyword before what we have deleted)
                        kw.RemoveLine(nextContentLineIndex);
                        // Steps back one so the next search starts before the removed line and
                        // finds whichever line slid into its place.
                        --nextContentLineIndex;
                    }
                    else if (trimmedLine.StartsWith("TYPE=", StringComparison.OrdinalIgnoreCase))
                    {
                        // Store for later
                        saveTypeLine = line;
                        kw.RemoveLine(nextContentLineIndex);
                        --nextContentLineIndex;
                    }
                    else
                    {
                        // For *DAMPING data lines with more than two values while the saved type
                        // contains STANDARD, only the first two values stay; the third goes to a
                        // new *TIME STEPPING keyword of type HILBER-HUGHES if the file has none
                        // yet.
                        if (keywordHasTypeEquals && saveTypeLine.IndexOf("STANDARD", StringComparison.OrdinalIgnoreCase) > 0)
                        {
                            // Bottom line, deal with Hilber Hughes
                            string[] items = DataLineParser.UseParserToSplitSimpleList(line, false);
                            int count = items.Count();
                            if (count > 2)
                            {
                                string newDampingLine = string.Format(" {0}, {1}", items[0], items[1]);
                                kw.SetLine(nextContentLineIndex, newDampingLine);

                                // Searched again for each such data line, so the keyword created
                                // for the first line is found on later ones and is not created
                                // twice.
                                List<Keyword> timeSteppingKeywords = FindKeywords("*TIME STEPPING");
                                if (timeSteppingKeywords.Count < 1)
                                {
                                    Keyword tsKW = new Keyword("*TIME STEPPING");
                                    tsKW.Add(" TYPE=HILBER-HUGHES");
                                    tsKW.Add(string.Format(" {0}", items[2]));
                                    Sections[0].Add(tsKW);
                                    LogManager.Add("Created *TIME STEPPING and moved the numerical damping coefficient there.");
                                }
                            }
                        }

                        // Add keywords (where missing)
                        if (keywordHasTypeEquals)
                        {
                            // The TYPE line goes above the group's SET= line when there is one, or
                            // else directly above the data line.
                            if (lineWithSet != -1)
                                kw.InsertLine(lineWithSet, saveTypeLine);
                            else
                                kw.InsertLine(nextContentLineIndex, saveTypeLine);

                            // Each insertion above the data line shifts it down by one, so the
                            // index is moved to keep pointing at it and the next search continues
                            // below it.
                            ++nextContentLineIndex;
                        }

                        // A group with no SET= line is given SET=ALL directly above its data line,
                        // below the TYPE line inserted just before it.
                        if (lineWithSet == -1)
                        {
                            kw.InsertLine(nextContentLineIndex, " SET=ALL");
                            ++nextContentLineIndex;
                        }

                        // Reset index and line defaults
                        lineWithSet = -1;
                        saveTypeLine = " TYPE=STANDARD";
                    }

                    // Find next line
                    nextContentLineIndex = kw.NextContentLineAfter(nextContentLineIndex);
                }
            }
        }

        /// <summary>
        /// The first OPTION= line seen creates *DAMPING FORMULATION in the first section holding
        /// that line verbatim, and the value is added to an existing but empty keyword. A later
        /// line whose value differs is only logged and the earlier value stays; for example
        /// OPTION=A then OPTION=a leaves A in place with no message.
        /// </summary>
        private void SetDampingFormulation(string optionLine)
        {
            // Without any section there is nowhere to place the keyword, so the option is dropped.
            if (Sections.Count() < 1)
                return;

            List<Keyword> dampingFormulationKWs = FindKeywords("*DAMPING FORMULATION");
            Keyword dampingFormulationKw = null;

            if (dampingFormulationKWs.Count == 0)
            {
                // Create it
                dampingFormulationKw = new Keyword("*DAMPING FORMULATION");
                dampingFormulationKw.Add(optionLine);
                Sections[0].Add(dampingFormulationKw);
                return;
            }

            dampingFormulationKw = dampingFormulationKWs[0];

            // Check the existing formulation against the one we want to store
            int nextLineWithContent = dampingFormulationKw.NextContentLineAfter(0);

            if (nextLineWithContent == -1) // No formulations specified, so can freely specify the one we want
            {
                dampingFormulationKw.Add(optionLine);
                return;
            }

            // Only the first content line of the existing keyword is compared with the new
            // request.
            string newlyDefinedLine = dampingFormulationKw.GetLine(nextLineWithContent);
            string previousFormulation = ExtractOptionValue(newlyDefinedLine);
            string toStoreFormulation = ExtractOptionValue(optionLine);

            if (previousFormulation.Equals(toStoreFormulation, StringComparison.OrdinalIgnoreCase))
                return; // Don't need to do anything, already the same

            LogManager.Add("Inconsistant damping formulation requests. \"" + toStoreFormulation +
                "\" requested but formulation already set to \"" + previousFormulation + "\"");
        }

        /// <summary>
        /// 7 is the length of "OPTION=", so for " OPTION=X2 " this returns "X2"; a line without the
        /// tag, or with nothing after it, gives an empty string.
        /// </summary>
        private string ExtractOptionValue(string optionLine)
        {
            int textIndex = optionLine.IndexOf("OPTION=", StringComparison.OrdinalIgnoreCase);
            if (textIndex == -1 || textIndex + 7 >= optionLine.Length)
                return "";

            return optionLine.Substring(textIndex + 7).Trim();
        }

        /// <summary>
        /// Rebuilds the first data line of each *RESTART from its LAST=, TYPE= and OPTION= items,
        /// in that order, and drops every other item. Frequency-domain files keep only LAST=.
        /// Time-domain files always get three comma-separated slots, left blank when missing, so "
        /// TYPE=A, LAST=5" becomes " LAST=5, TYPE=A, ".
        /// </summary>
        private void UpdateRestartKeyword(bool isFrequencyDomain)
        {
            List<Keyword> restartKeywords = FindKeywords("*RESTART");
            foreach (Keyword kw in restartKeywords)
            {
                int nextContentIndex = kw.NextContentLineAfter(0);
                // A *RESTART with no content line is left untouched.
                if (nextContentIndex < 0)
                    continue;

                string line = kw.GetLine(nextContentIndex);
                List<string> items = DataLineParser.UseParserToSplitSimpleList(line, false).ToList<string>();

                StringBuilder sb = new StringBuilder();
                sb.Append(" ");
                string lastAnalysisWanted = items.FirstOrDefault(p => p.StartsWith("LAST=", StringComparison.OrdinalIgnoreCase));
                string typeOfRestart = items.FirstOrDefault(p => p.StartsWith("TYPE=", StringComparison.OrdinalIgnoreCase));
                string fbOption = items.FirstOrDefault(p => p.StartsWith("OPTION=", StringComparison.OrdinalIgnoreCase));

                if (isFrequencyDomain)
                {
                    // If no LAST= item exists, StringBuilder.Append with a null string adds
                    // nothing, so the line is reduced to a single space.
                    sb.Append(lastAnalysisWanted);
                }
                else
                {
                    sb.Append(lastAnalysisWanted);

                    sb.Append(", ");
                    if (typeOfRestart != null)
                        sb.Append(typeOfRestart);

                    sb.Append(", ");
                    if (fbOption != null)
                        sb.Append(fbOption);
                }

                kw.SetLine(nextContentIndex, sb.ToString());
            }
        }

        /// <summary>
        /// Every *WAVE keyword feeds one shared dictionary and one WaveGeneralInfo, so lines of the
        /// same wave type from several *WAVE keywords end up in a single new keyword. The general
        /// options from all of them end up in a single *WAVE-GENERAL keyword.
        /// </summary>
        private void TransformWaveKeywords()
        {
            List<Keyword> waveKeywords = FindKeywords("*WAVE");
            if (waveKeywords.Count < 1)
                return;

            // Keys are upper-cased wave types taken from TYPE= lines, plus SELECTED-FREQUENCIES;
            // values are the data lines to copy under the new keyword for that type.
            Dictionary<string, List<string>> splitWaveKeywords = new Dictionary<string, List<string>>();
            WaveGeneralInfo wi = new WaveGeneralInfo();

            foreach (Keyword waveKeyword in waveKeywords)
            {
                ProcessOldWaveKeyword(waveKeyword, splitWaveKeywords, wi);
            }

            // There are extra lines in the wave types which don't need to be there for Cyrarex version 8 format
            if (splitWaveKeywords.ContainsKey("REGULAR")) // regular
                FixWaveRegularOptionOneLines(splitWaveKeywords["REGULAR"]);

            // *WAVE-TIME-HISTORY now doesn't use new lines for FILE=, instead it uses a comma-space
            if (splitWaveKeywords.ContainsKey("HISTORY")) // time history
                ConcatenateWaveHistoryLines(splitWaveKeywords["HISTORY"]);


            // Selected frequencies go in a *WAVE-GENERAL keyword
            List<string> selectedFreqs = null;
            // Selected frequencies are taken out of the dictionary so that they go into
            // *WAVE-GENERAL and are never looked up in the wave type map below.
            if (splitWaveKeywords.ContainsKey("SELECTED-FREQUENCIES"))
            {
                selectedFreqs = splitWaveKeywords["SELECTED-FREQUENCIES"];
                splitWaveKeywords.Remove("SELECTED-FREQUENCIES");
            }

            // Output the new syntax keywords
            CreateWaveGeneralKeyword(wi, selectedFreqs);
            foreach (string key in splitWaveKeywords.Keys)
            {
                // Each remaining key becomes a new keyword, named from the type map, that holds
                // that type's lines in the order they were read.
                string newKeyword = _waveTypeMap[key];
                Keyword kw = new Keyword(newKeyword);
                kw.Append(splitWaveKeywords[key]);
                LogManager.Add("Added " + newKeyword + ".");
                Sections[0].Add(kw);
            }
        }

        /// <summary>
        /// Sorts the content lines of one old *WAVE keyword into the shared dictionary by the most
        /// recent TYPE= line. Seed and kinematics option lines are taken into the general info
        /// instead. Lines that come before any TYPE= line and are not general options stay on the
        /// old keyword, which is then commented out; otherwise the old keyword is removed.
        /// </summary>
        private void ProcessOldWaveKeyword(Keyword waveKeyword, Dictionary<string, List<string>> splitWaveKeywords, WaveGeneralInfo generalWaveInfo)
        {
            Regex typeLinePattern = new Regex(@"^\s+TYPE\s*=\s*(?<Type>(\w|-)+)((,\s*|\s+)(?<Rest>.*)$|\s*$)", RegexOptions.IgnoreCase);
            // Case-sensitive and requires a comma or space before SPEC, so that SPEC = FP inside a
            // longer line is replaced by SPEC=NORMAL.
            Regex specFpPattern = new Regex(@"[, ](?<SpecFp>SPEC\s*=\s*FP)([, ]|$)");

            Regex selectedFreqPattern = new Regex(@"^\s+FREQUENCIES\s*=\s*SELECTED\s*$", RegexOptions.IgnoreCase);

            // A SEED line must hold a single whole number and nothing else, apart from the leading
            // indent and trailing spaces.
            Regex seedPattern = new Regex(@"^\s+SEED\s*=\s*([0-9]+)\s*$", RegexOptions.IgnoreCase);
            Regex kinematicsMwlPattern = new Regex(@"^\s+OPTION\s*=\s*MWL\s*$", RegexOptions.IgnoreCase);
            Regex kinematicsExtendedPattern = new Regex(@"^\s+OPTION\s*=\s*(EXTENDED|EXTEND)\s*$", RegexOptions.IgnoreCase);
            // Catches OPTION=EXTENDED or OPTION=EXTEND inside a longer line, including a trailing
            // comma, so it can be cut out while the rest of the line is kept.
            Regex optionExtendInlinePattern = new Regex(@"[, ](?<OptionExtend>OPTION\s*=\s*(EXTENDED|EXTEND)\s*,?)");

            Regex floatConvolutionPattern = new Regex(@"^\s+FLOAT_CONVOLUTION\s*=(.*)$", RegexOptions.IgnoreCase);
            Regex floatRaoForcesPattern = new Regex(@"^\s+FLOAT_RAO_FORCES\s*=(.*)$", RegexOptions.IgnoreCase);
            Regex floatQtfForcesPattern = new Regex(@"^\s+FLOAT_QTF_FORCES\s*=(.*)$", RegexOptions.IgnoreCase);


            List<string> generalSection = new List<string>();

            int lineIndex = waveKeyword.NextContentLineAfter(0);
            string currentWaveType = null;
            // Walks the content lines from the first line after the header until
            // NextContentLineAfter finds no more.
            while (lineIndex > 0)
            {
                string currentLine = waveKeyword.GetLine(lineIndex);

                // Where there is specified FP - synax doesn't match and we want normal anyway
                Match specFpMatch = specFpPattern.Match(currentLine);
                if (specFpMatch.Success)
                    currentLine = currentLine.Replace(specFpMatch.Groups["SpecFp"].Value, "SPEC=NORMAL");

                // Wave Type
                Match typeMatch = typeLinePattern.Match(currentLine);
                if (typeMatch.Success)
                {
                    // The type is upper-cased here, so the dictionary keys match the upper-case
                    // keys of the type map whatever case the file used.
                    currentWaveType = typeMatch.Groups["Type"].Value.Trim().ToUpper();

                    // Leaves only what followed the type on the same line; for example "
                    // TYPE=JONSWAP, 3.0, 10.0" sets the type to JONSWAP and continues with " 3.0,
                    // 10.0", while " TYPE=REGULAR" leaves an empty line that is not copied.
                    currentLine = typeMatch.Groups["Rest"].Value.Trim(new char[] { ',', ' ', '\t' });

                    if (currentLine.Length > 0) // Somewhat difficult to leave no space if nothing was on the line originally
                        currentLine = " " + currentLine;
                }

                bool didntCopyLine = false;

                // Matched after any TYPE= prefix has been stripped, so an inline OPTION=EXTEND is
                // found in the data that remains.
                Match optExtIndexMatch = optionExtendInlinePattern.Match(currentLine);

                // Now we need to process what we can from this line
                if (selectedFreqPattern.IsMatch(currentLine))
                {
                    // Switches the target list, so this marker line and the lines after it are
                    // collected as selected frequencies until the next TYPE= line.
                    currentWaveType = "SELECTED-FREQUENCIES";
                }
                else if (seedPattern.IsMatch(currentLine))
                {
                    // The whole SEED line is stored, indent included, and is not copied into any
                    // wave type list.
                    SetWaveGeneralOption(ref generalWaveInfo.Seed, currentLine, "SEED=");
                    didntCopyLine = true;
                }
                else if (kinematicsMwlPattern.IsMatch(currentLine))
                {
                    SetWaveGeneralOption(ref generalWaveInfo.Kinematics, " OPTION=MWL", "kinematics OPTION=");
                    didntCopyLine = true;
                }
                else if (kinematicsExtendedPattern.IsMatch(currentLine))
                {
                    SetWaveGeneralOption(ref generalWaveInfo.Kinematics, " OPTION=EXTENDED", "kinematics OPTION=");
                    didntCopyLine = true;
                }
                else if (optExtIndexMatch.Success)
                {
                    // extended/extend kinematics mentioned but on a regular wave line
                    SetWaveGeneralOption(ref generalWaveInfo.Kinematics, " OPTION=EXTENDED", "kinematics OPTION=");
                    // Only the inline option text is removed; the rest of the line is still copied
                    // under the current wave type.
                    currentLine = currentLine.Replace(optExtIndexMatch.Groups["OptionExtend"].Value, "");
                }

                // Empty lines, and lines already taken into the general info, are not copied.
                if (!didntCopyLine && currentLine.Length > 0)
                {
                    if (currentWaveType != null)
                    {
                        List<string> currentWaveList;
                        if (!splitWaveKeywords.ContainsKey(currentWaveType))
                        {
                            currentWaveList = new List<string>();
                            splitWaveKeywords[currentWaveType] = currentWaveList;
                        }
                        else
                        {
                            currentWaveList = splitWaveKeywords[currentWaveType];
                        }

                        currentWaveList.Add(currentLine);
                    }
                    else
                    {
                        generalSection.Add(currentLine);
                    }
                }

                lineIndex = waveKeyword.NextContentLineAfter(lineIndex);
            }

            // Was there anything we didn't understand in the original *WAVE keyword?
            if (generalSection.Count > 0)
            {
                // Keeps the header and the unrecognised lines and comments the keyword out, so the
                // text stays in the file for the user to review without being read as input.
                string firstLine = waveKeyword.GetLine(0);
                waveKeyword.ClearContent();
                waveKeyword.Add(firstLine);

                waveKeyword.Append(generalSection);
                waveKeyword.CommentOut("Unhandled content");

                LogManager.Add("Not all content under *WAVE was recognised or processed.");
            }
            else
            {
                RemoveKeyword(waveKeyword);
                LogManager.Add("Processed and removed old-format *WAVE keyword.");
            }
        }

        /// <summary>
        /// For a FILE= line followed by non-FILE lines, merges up to three values of the next line
        /// with the first value of the line after into one line ending in ENSEMBLES=1. For example,
        /// the lines FILE=a.txt, " 1, 2, 3", " 4" become FILE=a.txt, a comment line, and " 1, 2, 3,
        /// 4, ENSEMBLES=1".
        /// </summary>
        private void ConcatenateWaveHistoryLines(List<string> list)
        {
            Regex filePattern = new Regex(@"^\s+FILE\s*=\s*(.*)$", RegexOptions.IgnoreCase);
            int count = list.Count;

            // With two lines or fewer only the line right after FILE= is examined, and the loop
            // bound drops to count - 1 so that list[i + 1] stays inside the list.
            bool keepGoingUntil2Lines = count - 2 > 0;
            int i = 0;

            while (keepGoingUntil2Lines ? i < count - 2 : i < count - 1)
            {
                string currLine = list[i];
                if (filePattern.IsMatch(currLine))
                {
                    // When the line after next is another FILE= line, the flag is turned off for
                    // the rest of the list, so from then on only the one line that follows each
                    // FILE= line is rewritten.
                    string nextLine = list[i + 1];
                    string nextLine2 = keepGoingUntil2Lines ? list[i + 2] : null;

                    // this signifies there aren't two lines that start with FILE=, which suggests it's already in the new format.
                    if (!filePattern.IsMatch(nextLine))
                    {
                        // We have to be carefull of already new formatted files
                        keepGoingUntil2Lines = keepGoingUntil2Lines && !filePattern.IsMatch(nextLine2);
                        string[] items = DataLineParser.UseParserToSplitSimpleList(nextLine, false);
                        string[] moreItems = keepGoingUntil2Lines ? DataLineParser.UseParserToSplitSimpleList(nextLine2, false) : null;

                        int itemsCount = items.Count();
                        int moreItemCount = keepGoingUntil2Lines ? moreItems.Count() : 0;

                        // Lines carrying more values than this format holds are left exactly as
                        // they were.
                        if (itemsCount <= 3 && moreItemCount <= 4)
                        {
                            string newNextLine = string.Format(" {0}, {1}, {2}, {3}, ENSEMBLES=1",
                                itemsCount > 0 ? items[0] : "",
                                itemsCount > 1 ? items[1] : "",
                                itemsCount > 2 ? items[2] : "",
                                moreItemCount > 0 ? moreItems[0] : "");

                            if (keepGoingUntil2Lines)
                            {
                                // The first of the two merged lines becomes a comment line, so the
                                // list keeps its length and the indices of the lines after it stay
                                // valid.
                                list[i + 1] = "C Concatenated lines for Version 8 format, added ENSEMBLES=";
                                list[i + 2] = newNextLine;
                            }
                            else
                            {
                                list[i + 1] = newNextLine;
                            }

                            // We read up to but not including the i+2nd line, need to do i++ and then go onto the next line again (i++)
                            // NB: however for loop will also do an i++ at the end of this iteration - so only net i+2.
                            i += 2;
                        }
                    }
                }

                ++i;
            }
        }

        /// <summary>
        /// Cuts the line that follows each OPTION=ONE line down to its first three values, filling
        /// missing ones with empty text; for example " 1.5, 8.0, 0.0, 90.0" becomes " 1.5, 8.0,
        /// 0.0".
        /// </summary>
        private void FixWaveRegularOptionOneLines(List<string> list)
        {
            Regex optionOneRegex = new Regex(@"^\s+OPTION\s*=\s*ONE\s*$", RegexOptions.IgnoreCase);
            int count = list.Count;

            // The bound is count - 1 because each match reads the following line.
            for (int i = 0; i < count - 1; ++i)
            {
                string currLine = list[i];

                if (optionOneRegex.IsMatch(currLine))
                {
                    string nextLine = list[i + 1];
                    string[] nextLineItems = DataLineParser.UseParserToSplitSimpleList(nextLine, false);
                    int nextLineCount = nextLineItems.Count();

                    string newNextLine = string.Format(" {0}, {1}, {2}",
                        nextLineCount > 0 ? nextLineItems[0] : "",
                        nextLineCount > 1 ? nextLineItems[1] : "",
                        nextLineCount > 2 ? nextLineItems[2] : "");

                    list[i + 1] = newNextLine;
                    // Skips the line just rewritten so it is not tested against the OPTION=ONE
                    // pattern.
                    i++;
                }
            }
        }

        /// <summary>
        /// Writes nothing when no general option and no selected frequencies were collected.
        /// Otherwise it adds one *WAVE-GENERAL keyword to the first section with seed, kinematics,
        /// wave zone and the three float options in that fixed order, followed by the
        /// selected-frequency lines.
        /// </summary>
        private void CreateWaveGeneralKeyword(WaveGeneralInfo generalWaveInfo, List<string> selectedFreqs)
        {
            if (generalWaveInfo.Seed == null && generalWaveInfo.Kinematics == null && generalWaveInfo.Wavezone == null &&
                generalWaveInfo.FloatConvolution == null && generalWaveInfo.FloatRaoForces == null && generalWaveInfo.FloatQtfForces == null
                && selectedFreqs == null)
            {
                return;
            }
            Keyword waveGeneralKw = new Keyword("*WAVE-GENERAL");

            if (generalWaveInfo.Seed != null)
                waveGeneralKw.Add(generalWaveInfo.Seed);

            if (generalWaveInfo.Kinematics != null)
                waveGeneralKw.Add(generalWaveInfo.Kinematics);

            if (generalWaveInfo.Wavezone != null)
                waveGeneralKw.Add(generalWaveInfo.Wavezone);

            if (generalWaveInfo.FloatConvolution != null)
                waveGeneralKw.Add(generalWaveInfo.FloatConvolution);

            if (generalWaveInfo.FloatRaoForces != null)
                waveGeneralKw.Add(generalWaveInfo.FloatRaoForces);

            if (generalWaveInfo.FloatQtfForces != null)
                waveGeneralKw.Add(generalWaveInfo.FloatQtfForces);

            if (selectedFreqs != null)
                waveGeneralKw.Append(selectedFreqs);


            Sections[0].Add(waveGeneralKw);
            LogManager.Add("Added *WAVE-GENERAL.");
        }

        /// <summary>
        /// Holds one complete line for each *WAVE-GENERAL option, or null when the option was never
        /// seen; null values are left out of the keyword.
        /// </summary>
        internal class WaveGeneralInfo
        {
            public string Seed;
            public string Kinematics;
            public string Wavezone;
            public string FloatConvolution;
            public string FloatRaoForces;
            public string FloatQtfForces;
        }

        /// <summary>
        /// Each wrapper below passes the field and the description that SetWaveGeneralOption uses
        /// in its conflict message.
        /// </summary>
        private void SetWaveGeneralKinematics(WaveGeneralInfo gwi, string kinematics)
        {
            SetWaveGeneralOption(ref gwi.Kinematics, kinematics, "kinematics OPTION=");
        }

        private void SetWaveGeneralWavezone(WaveGeneralInfo gwi, string wavezone)
        {
            SetWaveGeneralOption(ref gwi.Wavezone, wavezone, "WAVEZONE=");
        }

        private void SetWaveGeneralFloatConv(WaveGeneralInfo gwi, string floatConv)
        {
            SetWaveGeneralOption(ref gwi.FloatConvolution, floatConv, "FLOAT_CONVOLUTION=");
        }

        private void SetWaveGeneralFloatRAOForces(WaveGeneralInfo gwi, string floatRaoForces)
        {
            SetWaveGeneralOption(ref gwi.FloatRaoForces, floatRaoForces, "FLOAT_RAO_FORCES=");
        }

        private void SetWaveGeneralFloatQTFForces(WaveGeneralInfo gwi, string floatQtfForces)
        {
            SetWaveGeneralOption(ref gwi.FloatQtfForces, floatQtfForces, "FLOAT_QTF_FORCES=");
        }

        /// <summary>
        /// The last value always wins. A message is logged only when an earlier value existed and
        /// differs other than by letter case; for example seeing SEED=1 and then SEED=2 keeps
        /// SEED=2 and logs a conflict.
        /// </summary>
        private void SetWaveGeneralOption(ref string option, string newValue, string description)
        {
            if (option != null && !option.Equals(newValue, StringComparison.OrdinalIgnoreCase))
                LogManager.Add("Redefining " + description + " under *WAVE-GENERAL, conflicting requests encountered.");

            option = newValue;
        }

        /// <summary>
        /// Turns each *INCLUDE keyword into plain #INCLUDE lines; this runs after
        /// CopyAssociatedFiles has already read the FILE= values.
        /// </summary>
        private void TransformIncludes()
        {
            List<Keyword> includes = FindKeywords("*INCLUDE");
            includes.ForEach(kwi => TransformInclude(kwi));
            if (includes.Count > 0)
                LogManager.Add("Converted *INCLUDE keywords to the new #INCLUDE format.");
        }

        /// <summary>
        /// Drops the header line and replaces an indented FILE= at the start of each remaining line
        /// with "#INCLUDE ", so " FILE=sub.key" becomes "#INCLUDE sub.key"; PreventAutoCommentOut
        /// is set, presumably so the now header-less keyword is not commented out automatically.
        /// </summary>
        private void TransformInclude(Keyword kwInclude)
        {
            Regex filePattern = new Regex(@"^(\s+FILE\s*=)", RegexOptions.IgnoreCase);

            kwInclude.RemoveLine(0);
            kwInclude.PreventAutoCommentOut = true;

            // After the header is removed, index 0 is the first former content line, so the loop
            // starts there.
            for (int i = 0; i < kwInclude.LineCount(); ++i)
                kwInclude.SetLine(i, filePattern.Replace(kwInclude.GetLine(i), "#INCLUDE "));
        }

        private void TransformLoad()
        {
            List<Keyword> loads = FindKeywords("*LOAD");
            loads.ForEach(kwl => TransformLoad(kwl));
            if (loads.Count > 0)
                LogManager.Add("Converted *LOAD to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// Splits the first line that carries both TYPE= and USER= into two lines, USER before
        /// TYPE; for example " TYPE=X, USER=f.dat" becomes " USER=f.dat" followed by " TYPE=X".
        /// Only the first such line in the keyword is changed.
        /// </summary>
        private void TransformLoad(Keyword kwLoad)
        {
            // The type group is greedy, so with several commas the split is made at the last ",
            // USER=" on the line.
            Regex divertedLoadParamPattern = new Regex(@"^(?<type>\s+TYPE\s*=.*)\s*,\s*(?<user>USER\s*=.*)$", RegexOptions.IgnoreCase);

            Match m;
            for (int i = 0; i < kwLoad.LineCount(); ++i)
            {
                m = divertedLoadParamPattern.Match(kwLoad.GetLine(i));
                if (m.Success)
                {
                    kwLoad.SetLine(i, " " + m.Groups["type"].Value.Trim());
                    // Inserting at i pushes the rewritten TYPE line down to i + 1, which puts the
                    // USER line above it.
                    kwLoad.InsertLine(i, " " + m.Groups["user"].Value.Trim());
                    return;
                }
            }
        }

        private void TransformBoundary()
        {
            List<Keyword> bndrys = FindKeywords("*BOUNDARY");
            bndrys.ForEach(kwl => TransformBoundary(kwl));
            if (bndrys.Count > 0)
                LogManager.Add("Converted *BOUNDARY to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// Splits TYPE=VESSEL and TYPE=SUBROUTINE lines that also carry USER= into a USER_VESSEL=
        /// or USER_BOUNDARY= line placed above the type line; for example " TYPE=VESSEL,
        /// USER=v.dat" becomes " USER_VESSEL=v.dat" followed by " TYPE=VESSEL".
        /// </summary>
        private void TransformBoundary(Keyword kwBoundary)
        {
            // The user group starts at the equals sign, so adding it to USER_VESSEL or
            // USER_BOUNDARY gives the full new parameter.
            Regex subroutineUserParamPattern = new Regex(@"^(?<type>\s+TYPE\s*=\s*VESSEL.*)\s*,\s*USER(?<user>\s*=.*)$", RegexOptions.IgnoreCase);
            Regex userBoundaryPattern = new Regex(@"^(?<type>\s+TYPE\s*=\s*SUBROUTINE)\s*,\s*USER(?<user>\s*=.*)$", RegexOptions.IgnoreCase);

            Match m;
            for (int i = 0; i < kwBoundary.LineCount(); ++i)
            {
                m = subroutineUserParamPattern.Match(kwBoundary.GetLine(i));
                if (m.Success)
                {
                    kwBoundary.SetLine(i, " " + m.Groups["type"].Value.Trim());
                    kwBoundary.InsertLine(i, " USER_VESSEL" + m.Groups["user"].Value.Trim());
                    // After the insert the type line sits at i + 1, which the loop visits next; it
                    // no longer contains USER=, so it is not split again.
                    continue;
                }

                m = userBoundaryPattern.Match(kwBoundary.GetLine(i));
                if (m.Success)
                {
                    kwBoundary.SetLine(i, " " + m.Groups["type"].Value.Trim());
                    kwBoundary.InsertLine(i, " USER_BOUNDARY" + m.Groups["user"].Value.Trim());
                    continue;
                }
            }
        }

        /// <summary>
        /// Replaces an OPTION=UPDATED line with ORIENTATION=INSTANTANEOUS, or, when there is none,
        /// adds ORIENTATION=INITIAL; in both cases the new line is inserted directly under the
        /// header.
        /// </summary>
        private void TransformPipConnection(Keyword kw)
        {
            // There is no updated option, thus we can assume it was updated.
            Regex pattern = new Regex(@"^\s+OPTION\s*=\s*UPDATED\s*$", RegexOptions.IgnoreCase);
            bool setToUpdated = false;

            for (int i = 0; i < kw.LineCount(); ++i)
            {
                if (pattern.IsMatch(kw.GetLine(i)))
                {
                    // The matched line is removed before the insert, and the loop stops, so only
                    // the first OPTION=UPDATED line is replaced.
                    kw.RemoveLine(i);
                    kw.InsertLine(1, " ORIENTATION=INSTANTANEOUS");
                    setToUpdated = true;
                    break;
                }
            }

            if (!setToUpdated)
                kw.InsertLine(1, " ORIENTATION=INITIAL");
        }

        /// <summary>
        /// Tracks the set type of each group and, for CONSTANT, MOONPOOL and REYNOLDS data lines,
        /// blanks the value at index 4 or 5 when it parses as exactly zero. For example the
        /// CONSTANT line " 0.1, 1.2, 0.0, 1.0, 0.0" becomes " 0.1,1.2,0.0,1.0, ".
        /// </summary>
        private void UpdateHydrodynamicSetsKeywords()
        {
            // TYPE= is only recognised when it follows SET= on the same line.
            Regex typeLinePattern = new Regex(@"^\s+SET=.*(,\s*|\s+)TYPE=\s*(?<Type>.*)$", RegexOptions.IgnoreCase);
            Regex setLineWithoutType = new Regex(@"^\s+SET=.*$", RegexOptions.IgnoreCase);

            bool fixedSomething = false;

            Dictionary<string, int> fixThese = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Zero-based position in the data line of the value to blank for each set type; types
            // not listed here are left alone.
            fixThese["CONSTANT"] = 4;
            fixThese["MOONPOOL"] = 4;
            fixThese["REYNOLDS"] = 5;

            // A zero Ca is now taken literally, so it is replaced by a blank value to keep the default
            List<Keyword> allKw = FindKeywords("*HYDRODYNAMIC SETS");
            foreach (Keyword kw in allKw)
            {
                int nextLine = kw.NextContentLineAfter(0);

                // Each keyword starts with CONSTANT, and a SET= line without TYPE= sets it back to
                // CONSTANT for its group.
                string currentSeType = "CONSTANT"; // default type is always CONSTANT
                while (nextLine > 0)
                {
                    string line = kw.GetLine(nextLine);

                    Match m = typeLinePattern.Match(line);
                    if (m.Success)
                    {
                        currentSeType = m.Groups["Type"].Value.Trim();
                    }
                    // This line doesn't say what the type is
                    else if (setLineWithoutType.IsMatch(line))
                    {
                        currentSeType = "CONSTANT";
                    }
                    // types we fix
                    else if (fixThese.Keys.Contains(currentSeType))
                    {
                        string[] items = DataLineParser.UseParserToSplitSimpleList(line, false);
                        int numOfItems = items.Count();

                        int cmLoc = fixThese[currentSeType];
                        double cmValue = 0.0;
                        // Lines too short to reach the position, or whose value there does not
                        // parse, are left as they are.
                        if (cmLoc < numOfItems && branelorDoubleParser.TryParse(items[cmLoc], out cmValue))
                        {
                            if (cmValue == 0.0)
                            {
                                // Reprint this line, but put blank for the value at cmLoc
                                StringBuilder sb = new StringBuilder();
                                sb.Append(" ");
                                // The line is rebuilt with commas but without spaces after them,
                                // and a single space stands in for the blanked value.
                                for (int i = 0; i < numOfItems; ++i)
                                {
                                    if (i != cmLoc)
                                    {
                                        sb.Append(items[i]);
                                    }
                                    else
                                    {
                                        sb.Append(" ");
                                    }

                                    if (i < numOfItems - 1)
                                        sb.Append(",");
                                }

                                kw.SetLine(nextLine, sb.ToString());
                                fixedSomething = true;
                            }
                        }
                    }

                    nextLine = kw.NextContentLineAfter(nextLine);
                }
            }

            if (fixedSomething)
            {
                LogManager.Add("In previous versions of Cyrarex, leaving Normal Added Mass (Ca) blank and setting it to zero both resulted in the default of Ca = Cm - 1 being used. " +
                                    "In Cyrarex Version 8, only blank results in the default being used, zero is taken as a valid value for Ca.");
                LogManager.Add("Ca value of zero replaced with a blank value to ensure default of Ca = Cm = 1 is used.");
            }
        }

        /// <summary>
        /// Only the first *DATABASE keyword is converted. Its lines are sorted into a TIME= option,
        /// an optional timestep line after TIME=SELECTED, a statistics request, an INCLUDE line
        /// and, after a line reading ELEMENTS, element lines. TIME and timestep stay on *DATABASE;
        /// the rest moves to a new *DATABASE CONTENT keyword, with element lines turned into a
        /// named set.
        /// </summary>
        private void UpdateDatabaseKeywords()
        {
            // Captures the TIME value up to the first comma or space and notes whether
            // OUTPUT=EXTENDED follows on the same line.
            Regex timeLinePattern = new Regex(@"^\s+TIME=(?<TimeOption>[^,\s]*)((,\s*|\s+)(?<OutputExtended>OUTPUT=EXTENDED))?\s*$", RegexOptions.IgnoreCase);
            // Matches INCLUDE=STATISTICS with an optional START= time that is captured without any
            // commas or spaces.
            Regex statLinePattern = new Regex(@"^\s+INCLUDE\s*=\s*STATISTICS((,\s*|\s+)(START\s*=\s*(?<StatsStartTime>[^,\s]*)))?\s*$", RegexOptions.IgnoreCase);

            List<Keyword> dbKeyword = FindKeywords("*DATABASE");
            if (dbKeyword.Count < 1)
                return;

            Keyword thisKw = dbKeyword[0];

            string newTimeOption = null;
            bool outputExtended = false;
            string newDataTimestepOption = null;
            bool newOutputStats = false;
            string newOutputStatsStartTime = null;
            string chosenElements = null;
            List<string> databaseElementLines = new List<string>();

            int lineInd = thisKw.NextContentLineAfter(0);
            bool lastWasTime = false;
            bool afterCheck = false;
            while (lineInd > 0)
            {
                string line = thisKw.GetLine(lineInd);
                string trimmedLine = line.Trim();

                // lastWasTime is set only together with newTimeOption, so the value is never null
                // here; after TIME=SELECTED the very next content line is kept as the timestep
                // line.
                if (lastWasTime && newTimeOption.Equals("SELECTED", StringComparison.OrdinalIgnoreCase))
                {
                    newDataTimestepOption = line;
                    lastWasTime = false;
                }
                else if (afterCheck)
                {
                    // Read all after elements
                    databaseElementLines.Add(line);
                }
                else
                {
                    // Prepare for indicator we're now reading all the after-element lines
                    if (lastWasTime)
                        lastWasTime = false;

                    // A trimmed line that is exactly ELEMENTS, in upper case, switches on
                    // collection, and every later content line is taken as an element line.
                    if (trimmedLine.Equals("ELEMENTS"))
                    {
                        afterCheck = true;
                    }
                    else
                    {
                        // Parse for time option, statistics from time
                        Match m = timeLinePattern.Match(line);
                        Match m2;
                        if (m.Success)
                        {
                            newTimeOption = m.Groups["TimeOption"].Value;
                            outputExtended = m.Groups["OutputExtended"].Value.Length > 0;
                            lastWasTime = true;
                        }
                        else if ((m2 = statLinePattern.Match(line)).Success)
                        {
                            newOutputStats = true;
                            if (m2.Groups["StatsStartTime"].Value.Length > 0)
                                newOutputStatsStartTime = m2.Groups["StatsStartTime"].Value;
                        }
                        else if (trimmedLine.StartsWith("INCLUDE", StringComparison.OrdinalIgnoreCase)) // Other INCLUDE lines - like for include=6
                        {
                            chosenElements = line;
                        }
                    }
                }

                lineInd = thisKw.NextContentLineAfter(lineInd);
            }



            // Check if we need to declare an element set defintion for this database keyword to exist
            string selectedElementSetName = ProcessDatabaseElements(databaseElementLines);

            List<string> databaseKwLines = new List<string>();
            List<string> databaseContentLines = new List<string>();

            if (newTimeOption != null)
                databaseKwLines.Add(String.Format(@" TIME={0}", newTimeOption));
            if (newDataTimestepOption != null)
                databaseKwLines.Add(newDataTimestepOption);

            if (selectedElementSetName != null)
                databaseContentLines.Add(String.Format(@" SET={0}", selectedElementSetName));

            if (newOutputStats && newOutputStatsStartTime != null)
                databaseContentLines.Add(String.Format(" OPTION=STATISTICS, START={0}", newOutputStatsStartTime));
            else if (newOutputStats)
                databaseContentLines.Add(" OPTION=STATISTICS");

            // Extended output adds items 2 and 3 to the selection; with no INCLUDE line it becomes
            // " INCLUDE=2, 3", otherwise for example " INCLUDE=6" becomes " INCLUDE=6, 2, 3".
            if (outputExtended && chosenElements != null)
                chosenElements += ", 2, 3"; // Extened = Tension=2, Shear Force=3
            else if (outputExtended) // There was no include line (include all)
                chosenElements = " INCLUDE=2, 3"; // Extened = Tension=2, Shear Force=3

            if (chosenElements != null)
                databaseContentLines.Add(chosenElements);

            // Create the new keyword
            if (databaseKwLines.Count > 0 || databaseContentLines.Count > 0)
            {
                // The keyword is cleared and rebuilt only when something was recognised; a
                // *DATABASE with nothing recognised is left exactly as it was.
                thisKw.ClearContent();
                thisKw.Add("*DATABASE");
                thisKw.Append(databaseKwLines);
                LogManager.Add("Updated *DATABASE to Version 8 format.");
            }

            if (databaseContentLines.Count > 0)
            {
                // The new contents keyword goes into the first section, like the other keywords
                // this class creates.
                KeywordFileSection firstSection = Sections[0];

                Keyword dbContentKw = new Keyword("*DATABASE CONTENT");
                dbContentKw.Append(databaseContentLines);
                firstSection.Add(dbContentKw);
                LogManager.Add("Added *DATABASE CONTENTS keyword containing options which used to appear under *DATABASE.");
            }

        }

        /// <summary>
        /// Returns the name given on a SET= element line if there is one, and discards the other
        /// element lines in that case. Otherwise it puts the lines into a new *ELEMENT SETS keyword
        /// under an automatic name and returns that name; with no lines it returns null.
        /// </summary>
        private string ProcessDatabaseElements(List<string> elementsLines)
        {
            // Case-sensitive and captures everything after the equals sign, so any spaces after
            // SET= stay in the returned name.
            Regex setLinePattern = new Regex(@"^\s+SET\s*=(?<SetName>.*)$");

            // Check we actually have any of the elements
            if (elementsLines == null || elementsLines.Count < 1)
                return null;

            List<string> allLinesExceptSetLine = new List<string>();

            // If we already have a SET line, return that set name
            foreach (string line in elementsLines)
            {
                Match m = setLinePattern.Match(line);
                if (m.Success)
                    return m.Groups["SetName"].Value;

                allLinesExceptSetLine.Add(line);
            }

            // If there were no current sets, we need to make a new auto set.
            string autoSetName = "DatabaseContents";

            // If there have been other auto generated sets, there could conflict
            int exists = 0;
            if (_elementSetDefs != null)
            {
                // Tries DatabaseContents, then DatabaseContents0, DatabaseContents1 and so on
                // until none of the sets read at the start has that name; sets created since then
                // are not checked.
                while (_elementSetDefs.Find(delegate(SetDef p) { return p.SetName.Equals(autoSetName, StringComparison.OrdinalIgnoreCase); }) != null)
                    autoSetName = string.Format("DatabaseContents{0}", exists++);
            }

            // Create new set keyword
            Keyword kwElSet = new Keyword("*ELEMENT SETS");
            kwElSet.Add(string.Format(" SET={0}", autoSetName));
            kwElSet.Append(allLinesExceptSetLine);

            // Prefer $MODEL, initial static
            KeywordFileSection modelSection = Sections.FirstOrDefault(p => "$MODEL".Equals(p.Name, StringComparison.OrdinalIgnoreCase));
            // The new set goes into the $MODEL section when the file has one; otherwise it goes
            // into the first section and the user is warned to check where it ended up.
            if (modelSection != null)
            {
                modelSection.Add(kwElSet);
                LogManager.Add("Automatically defined an element set \"" + autoSetName + "\" when importing *DATABASE");
            }
            else
            {
                // No model section, put it in the initial static section. 
                KeywordFileSection firstSection = Sections[0];
                firstSection.Add(kwElSet);
                LogManager.Add("Automatically defined an element set \"" + autoSetName + "\" when importing *DATABASE");
                LogManager.Add("If this file represents a restart load case, it now has an unwanted $MODEL section");
                LogManager.Add("You may need to manually move the new element set definition to the initial static analysis.");
            }

            return autoSetName;
        }

        /// <summary>
        /// Each obsolete *ELEM keyword is merged into *ELEMENT SETS in $MODEL; the associated
        /// keyword named last is the one whose set references are renamed when a set name clashes.
        /// </summary>
        private void ProcessObsoleteKeywords()
        {
            ProcessObsoleteElemKeyword("*ELEM GEOM", "*ELEMENT SETS", "$MODEL", "*GEOMETRIC SETS", "$MODEL");
            ProcessObsoleteElemKeyword("*ELEM HYDR", "*ELEMENT SETS", "$MODEL", "*HYDRODYNAMIC SETS", "$MODEL");
            ProcessObsoleteElemKeyword("*ELEM DAMP", "*ELEMENT SETS", "$MODEL", "*DAMPING", "$LOAD CASE");
            ProcessObsoleteElemKeyword("*ELEM STIFF", "*ELEMENT SETS", "$MODEL", "*STIFFENER", "$MODEL");
            ProcessObsoleteElemKeyword("*ELEM GUIDE", "*ELEMENT SETS", "$MODEL", "*GUIDE", "$MODEL");
            ProcessObsoleteElemKeyword("*ELEM TEMP", "*ELEMENT SETS", "$MODEL", "*TEMPERATURE", "$LOAD CASE");
            ProcessObsoleteElemKeyword("*ELEM INTER", "*ELEMENT SETS", "$MODEL", "*INTERNAL FLUID", "$LOAD CASE");
            ProcessObsoleteElemKeyword("*ELEM WINCH", "*ELEMENT SETS", "$MODEL", "*WINCH", "$LOAD CASE");

            // And a particularly special case
            ProcessObsoleteNonlinearRampKeyword();

        }

        /// <summary>
        /// Needs both the target section and the $OBSOLETE section, and creates the target keyword
        /// if the section lacks one. Each set group of every matching obsolete keyword is appended
        /// to the first target keyword, after which the obsolete keyword is removed. A set name
        /// already defined there is renamed with a number suffix, both in the group and in the
        /// associated keywords.
        /// </summary>
        private void ProcessObsoleteElemKeyword(string OldKeyName, string NewKeyName, string NewSectionName, string AssocKeyName, string AssocSectionName)
        {
            KeywordFileSection newSection = FindSection(NewSectionName);
            KeywordFileSection assocSection = FindSection(AssocSectionName);
            KeywordFileSection obsoleteSection = FindSection("$OBSOLETE");

            // We may or may not have this section, don't care
            if (newSection == null || obsoleteSection == null)
                return;

            List<Keyword> obsoleteKeywords = obsoleteSection.FindKeywords(OldKeyName);
            List<Keyword> newKeywords = newSection.FindKeywords(NewKeyName);
            List<Keyword> assocKeywords = new List<Keyword>();

            // Nothing is created when there is no obsolete keyword of this kind.
            if (obsoleteKeywords.Count < 1)
                return;

            Keyword newKeyword;
            if (newKeywords.Count < 1)
            {
                // Create the new keyword
                newKeyword = new Keyword(NewKeyName);
                newSection.Add(newKeyword);
            }
            else
            {
                newKeyword = newKeywords[0];
            }

            // Find keywords that have a set-based relation to these element keywords
            if (AssocKeyName != null && AssocKeyName.Length > 0 && assocSection != null)
                assocKeywords = assocSection.FindKeywords(AssocKeyName);

            // Now we should copy all the content of the obsolete element keywords into the new syntax type keywords.
            foreach (Keyword kw in obsoleteKeywords)
            {
                List<List<string>> sets = kw.GetSetGroups();
                foreach (List<string> set in sets)
                {
                    // The first line of each group is taken to be its SET= line, and the set name
                    // is read from it.
                    Match setPatternMatch = KeywordFile.SetLinePattern.Match(set[0]);
                    string setName = setPatternMatch.Groups["SetName"].Value;

                    // Some models have obsolete element keywords that specify the same set name multiple times.
                    // This isn't allowed in new syntax, so we need to modify the new-syntax keyword to add new sets
                    // and to change references in any relevant associated keywords

                    bool alreadyExists = newKeyword.IsSetDefined(setName);
                    // Tries setName1, setName2 and so on until a free name is found; for example
                    // with RISER and RISER1 already defined, the group is renamed RISER2.
                    if (alreadyExists)
                    {
                        // Generate a new, non-existant name
                        int numSuffix = 0;
                        string newSetName = setName;
                        while (alreadyExists)
                        {
                            numSuffix++;
                            newSetName = string.Format("{0}{1}", setName, numSuffix);
                            alreadyExists = newKeyword.IsSetDefined(newSetName);
                        }

                        // Change the name in this set keyword
                        RenameGroupSetName(set, setName, newSetName);

                        // Change any of those associated keywords which referred to the setName
                        foreach (Keyword assocKw in assocKeywords)
                            assocKw.RenameSet(setName, newSetName);
                    }

                    // Out output keyword is ready, add this set of connectors to it
                    newKeyword.Append(set);
                }

                // Remove this obsolete old syntax keyword now we don't need it
                obsoleteSection.Remove(kw);
            }
        }

        /// <summary>
        /// Rewrites SET=OldName at the end of each set line in the group to SET=NewName, ignoring
        /// letter case and allowing spaces or tabs after the equals sign; a line where the old name
        /// is not the trailing text stays as it is.
        /// </summary>
        private void RenameGroupSetName(List<string> Group, string OldName, string NewName)
        {
            int num = Group.Count;

            for (int i = 0; i < num; ++i)
            {
                Match m = KeywordFile.SetLinePattern.Match(Group[i]);
                if (m.Success)
                {
                    // The name is matched literally after SET=, up to the end of the line.
                    Group[i] = Regex.Replace(Group[i], @"SET=[ \t]*" + Regex.Escape(OldName) + "$", p => "SET=" + NewName, RegexOptions.IgnoreCase);
                }
            }
        }

        /// <summary>
        /// Replaces every *RAMP in $LOAD CASE with a single *RAMP TYPE=NONLINEAR and removes only
        /// the first *NONLINEAR RAMP from $OBSOLETE; nothing of the old keyword's content is
        /// carried over.
        /// </summary>
        private void ProcessObsoleteNonlinearRampKeyword()
        {
            KeywordFileSection oldSyntaxSection = FindSection("$OBSOLETE");

            // We may or may not have this section, don't care
            if (oldSyntaxSection == null)
                return;

            List<Keyword> nonlinearRampKeywords = oldSyntaxSection.FindKeywords("*NONLINEAR RAMP");
            if (nonlinearRampKeywords.Count < 1)
                return;

            Keyword obsoleteKw = nonlinearRampKeywords[0];

            // Remove the old syntax keyword from the obsolete section
            oldSyntaxSection.Remove(obsoleteKw);

            // Look for the new syntax keyword in the analysis type
            KeywordFileSection newSyntaxSection = FindSection("$LOAD CASE");
            // Without a $LOAD CASE section one is created and added at the end of the section
            // list.
            if (newSyntaxSection == null)
            {
                newSyntaxSection = new KeywordFileSection("$LOAD CASE");
                Sections.Add(newSyntaxSection);
            }

            List<Keyword> rampKeywords = newSyntaxSection.FindKeywords("*RAMP");

            // Only one subset of parameters were altered in a consistent manner
            // This subset is only extremely relevant under high currents, so we just delete all the old stuff
            foreach (Keyword kw in rampKeywords)
            {
                newSyntaxSection.Remove(kw);
            }

            // Create a new subset keyword
            List<string> rampLines = new List<string>();
            rampLines.Add("*RAMP");
            rampLines.Add(" TYPE=NONLINEAR");
            newSyntaxSection.Add(new Keyword(rampLines));
        }

        /// <summary>
        /// Rewrites the first content line of each *PRINT in $LOAD CASE as named parameters; for
        /// example " 10, 5" becomes " START=10, INCREMENT=5", and any further values are dropped.
        /// </summary>
        private void UpdatePrintKeywords()
        {
            List<Keyword> printKeywords = FindKeywords("*PRINT", "$LOAD CASE");
            foreach (Keyword kw in printKeywords)
            {
                int nextContentLine = kw.NextContentLineAfter(0);
                // A keyword with no content line, or with fewer than two values, is logged and
                // commented out rather than guessed at.
                if (nextContentLine == -1)
                {
                    LogManager.Add("Unexpected format for *PRINT", kw);
                    kw.CommentOut("Unexpected format for *PRINT");
                    continue;
                }

                string currentLine = kw.GetLine(nextContentLine);
                string[] splitLine = DataLineParser.UseParserToSplitSimpleList(currentLine, false);
                if (splitLine.Count() < 2)
                {
                    LogManager.Add("Unexpected format for *PRINT", kw);
                    kw.CommentOut("Unexpected format for *PRINT");
                    continue;
                }

                string start = splitLine[0];
                string increment = splitLine[1];

                string newLine = string.Format(" START={0}, INCREMENT={1}", start, increment);
                // Removing the line and inserting a new one at the same index replaces it in
                // place.
                kw.RemoveLine(nextContentLine);
                kw.InsertLine(nextContentLine, newLine);
            }
        }

        /// <summary>
        /// Moves an AXIS= line that is the first content line of a *VESSEL VELOCITY onto the end of
        /// every VESSEL= line below it; for example AXIS=A1 followed by " VESSEL=V1" gives "
        /// VESSEL=V1, AXIS=A1".
        /// </summary>
        private void UpdateVesselVelocityKeywords()
        {
            List<Keyword> vesselVelocities = FindKeywords("*VESSEL VELOCITY", "$LOAD CASE");
            foreach (Keyword kw in vesselVelocities)
            {
                // Needs a header, the AXIS= line and at least one more line; a keyword whose first
                // content line is not AXIS= is left unchanged.
                if (kw.LineCount() < 3)
                    continue;

                int firstLine = kw.NextContentLineAfter(0);
                if (firstLine == -1)
                    continue;

                string line = kw.GetLine(firstLine).Trim();
                if (!line.StartsWith("AXIS=", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Now we know the 1st line is the one to destroy, and the one to replace
                kw.RemoveLine(firstLine);

                // Starting at this previous first line, we need to find vessel= lines to add the axis to (to the end)
                for (int i = firstLine; i < kw.LineCount(); ++i)
                {
                    string currLine = kw.GetLine(i);
                    string trimmedLine = currLine.Trim();
                    if (trimmedLine.StartsWith("VESSEL=", StringComparison.OrdinalIgnoreCase))
                    {
                        string newLine = currLine + ", " + line;
                        kw.SetLine(i, newLine);
                    }
                }
            }

            if (vesselVelocities.Count > 0)
                LogManager.Add("Converted *VESSEL VELOCITY keyword to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// Rewrites the data line that follows each SET= line. Values 4 and 5 become CORIOLIS= and
        /// AXIAL_INERTIA= flags, and CENTRIFUGAL=INCLUDE is put in front of value 5 when it exists.
        /// For example " F1, 1.0, 0.0, 0.0, 1, 0" becomes " F1, 1.0, 0.0, 0.0, CORIOLIS=INCLUDE,
        /// CENTRIFUGAL=INCLUDE, AXIAL_INERTIA=EXCLUDE".
        /// </summary>
        private void UpdateInternalFluid()
        {
            List<Keyword> internalFluids = FindKeywords("*INTERNAL FLUID", "$LOAD CASE");
            bool madeChanges = false;

            foreach (Keyword kw in internalFluids)
            {
                if (kw.LineCount() < 2)
                    continue;

                bool nextLineIsSetDef = false;
                int i = kw.NextContentLineAfter(0);
                double value = 0.0;
                while (i > 0)
                {
                    string line = kw.GetLine(i).Trim();

                    if (line.Trim().StartsWith("SET=", StringComparison.OrdinalIgnoreCase))
                    {
                        nextLineIsSetDef = true;
                        i = kw.NextContentLineAfter(i);
                        continue;
                    }

                    if (nextLineIsSetDef)
                    {
                        string[] items = DataLineParser.UseParserToSplitSimpleList(line, false);

                        // Lines with fewer than five values are left alone and the SET= marker
                        // stays set, so the next content line is also tried as data.
                        if (items.Length < 5) // Need at least setname, sp gravity, pres top, lvl top, disp coefficient
                        {
                            i = kw.NextContentLineAfter(i);
                            continue; // Don't understand this format, probably a new format file already
                        }

                        // A value that is zero or not a number becomes EXCLUDE, the exact text "1"
                        // becomes INCLUDE, and any other number, such as 1.0, is left as written.
                        if (!branelorDoubleParser.TryParse(items[4], out value) || value == 0.0)
                            items[4] = "CORIOLIS=EXCLUDE";
                        else if (items[4] == "1")
                            items[4] = "CORIOLIS=INCLUDE";

                        if (items.Length > 5)
                        {
                            if (!branelorDoubleParser.TryParse(items[5], out value) || value == 0.0)
                                items[5] = "AXIAL_INERTIA=EXCLUDE";
                            else if (items[5] == "1")
                                items[5] = "AXIAL_INERTIA=INCLUDE";
                        }

                        StringBuilder sb = new StringBuilder(" " + items[0]);
                        for (int j = 1; j < items.Length; ++j)
                        {
                            if (j != 5)
                                sb.Append(", ");
                            else
                                sb.Append(", CENTRIFUGAL=INCLUDE, ");
                            sb.Append(items[j]);
                        }

                        kw.SetLine(i, sb.ToString());
                        madeChanges = true;
                    }
                    // Only the first data line after each SET= line is rewritten.
                    nextLineIsSetDef = false;
                    i = kw.NextContentLineAfter(i);
                }
            }

            if (madeChanges)
                LogManager.Add("Converted *INTERNAL FLUID keyword to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// Inserts SET=ALL above the first content line of each *POISSON in $MODEL unless that line
        /// is already a SET= line; a keyword with only its header is skipped.
        /// </summary>
        private void UpdatePoissonKeywords()
        {
            List<Keyword> poissonKws = FindKeywords("*POISSON", "$MODEL");
            foreach (Keyword kw in poissonKws)
            {
                int n = kw.LineCount();
                if (n < 2)
                    continue;

                int lineIndex = kw.NextContentLineAfter(0);
                if (lineIndex == -1)
                    continue; // I guess this means no Poisson keyword in hte model

                string line = kw.GetLine(lineIndex).Trim();
                if (line.StartsWith("SET=", StringComparison.OrdinalIgnoreCase)) // All good, already in the right format
                    continue;

                // It must not have been specified - need to insert SET=ALL
                kw.InsertLine(lineIndex, " SET=ALL");
            }

            if (poissonKws.Count > 0)
                LogManager.Add("Converted *POISSON keyword to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// For *P-Y keywords in $MODEL whose first content line is not SET=, this inserts SET=ALL
        /// and turns each NODE=n line into a DEPTH= line. The depth is the negative X of that node
        /// from the list built by DetermineNodeLocations; for example a node at X = -35.2 gives "
        /// DEPTH=35.2". An unknown node and the lines after it are commented out until a known
        /// NODE= line appears.
        /// </summary>
        private void UpdatePYKeywords()
        {
            List<Keyword> pyKws = FindKeywords("*P-Y", "$MODEL");
            bool foundSoilCurves = false;

            foreach (Keyword kw in pyKws)
            {
                int n = kw.LineCount();

                if (n < 2)
                    continue;

                int lineIndex = kw.NextContentLineAfter(0);
                if (lineIndex == -1)
                    continue; // I guess this means no SOIL CURVES keyword in hte model

                string line = kw.GetLine(lineIndex).Trim();
                // A keyword that already starts with SET= is taken as already converted, and its
                // NODE= lines are not touched.
                if (line.StartsWith("SET=", StringComparison.OrdinalIgnoreCase)) // All good, already in the right format
                    continue;

                // It must not have been specified - need to insert SET=ALL
                kw.InsertLine(lineIndex, " SET=ALL");
                // Moves past the inserted SET=ALL line back to the original first content line, so
                // the conversion starts there.
                lineIndex++;

                // Now convert all the NODE= lines into Depth= lines

                bool needComment = false;

                while (lineIndex != -1)
                {
                    string thisLine = kw.GetLine(lineIndex);
                    string trimmedLine = thisLine.Trim();

                    if (trimmedLine.StartsWith("NODE=", StringComparison.OrdinalIgnoreCase))
                    {
                        int nodeNum;
                        NodeDef foundNode = null;

                        // It should be a number
                        if (int.TryParse(trimmedLine.Substring("NODE=".Length), out nodeNum))
                        {
                            // Find the node in the list of recorded local positions from GEN statements (and other lists)
                            foundNode = _nodeDefinitions.Find(delegate(NodeDef p) { return p.Number == nodeNum; });
                        }

                        // Couldn't find it, so we'll need to comment it out and notify the user
                        if (foundNode == null)
                        {
                            LogManager.AddFormat("*P-Y keyword has the unrecognised line: {0}", false, trimmedLine);
                            kw.SetLine(lineIndex, "C " + trimmedLine);
                            // A marker line is inserted above the commented line, and the index
                            // moves down one so the search continues below the commented line.
                            kw.InsertLine(lineIndex, "C Unrecognised node");
                            lineIndex++;
                            foundSoilCurves = true;
                            needComment = true;
                        }
                        else
                        {
                            // Set line using the depth value in place of X - remember depth should be -X - - X = 0 => depth = surface.
                            kw.SetLine(lineIndex, string.Format(NumberHandlerCulture.Culture, " DEPTH={0}", (foundNode.X * -1.0)));

                            foundSoilCurves = true;
                            needComment = false;
                        }
                    }
                    // Lines following an unrecognised node are commented out as well
                    else if (needComment)
                    {
                        kw.SetLine(lineIndex, "C " + trimmedLine);
                        foundSoilCurves = true;
                    }

                    lineIndex = kw.NextContentLineAfter(lineIndex);
                } // while finding more content
            }

            if (foundSoilCurves)
            {
                LogManager.Add("Converted *P-Y keyword to Cyrarex Version 8 format (by depth rather than by node).");

                // Because SET=ALL may not suit a file with *PIP SECTION, the user is also sent a
                // warning message.
                if (FindKeywords("*PIP SECTION").Count > 0)
                {
                    LogManager.Add("The importer has automatically applied the p-y curve to SET=ALL. This may not be appropriate in the case of a pipe-in-pipe analysis. Please review the keyword file.");
                    MessageManager.Add(MessageLevel.Warning, "Updated the *P-Y keyword in" + FileType.FileHelper.FullPath + " to the Version 8.1 format (by depth rather than by node). These curves have been applied to SET=ALL, which may not be appropriate in the case of pipe-in-pipe analysis. Please review the keyword file."); 
                }
            }
        }

        /// <summary>
        /// Cuts the first content line of each *TOLERANCE in $LOAD CASE to at most 3 values for
        /// frequency-domain files or 6 otherwise, and inserts an ANALYSIS= line above it; for
        /// example an eight-value time-domain line keeps its first six values.
        /// </summary>
        private void UpdateTolerance(bool isFrequencyDomain)
        {
            List<Keyword> toleranceKws = FindKeywords("*TOLERANCE", "$LOAD CASE");

            // 8.0 accepts 7 numbers for frequency domain anyway
            int n = isFrequencyDomain ? 3 : 6; // max of N numbers on this line in 8.1 (not R.S,Err,Max.It)

            bool madeChanges = false;

            foreach (Keyword tolKw in toleranceKws)
            {
                int firstValueLine = tolKw.NextContentLineAfter(0);
                // A keyword with no content line is logged and commented out.
                if (firstValueLine == -1)
                {
                    LogManager.Add("Unexpected format for *TOLERANCE:", tolKw);
                    tolKw.CommentOut("Unexpected format for *TOLERANCE");
                    continue;
                }

                string line = tolKw.GetLine(firstValueLine);
                string[] items = DataLineParser.UseParserToSplitSimpleList(line, false);
                StringBuilder sb = new StringBuilder();
                sb.Append(@" ");
                for (int i = 0; i < items.Count() && i < n; ++i)
                {
                    if (i > 0)
                        sb.Append(", ");

                    sb.Append(items[i]);
                }
                tolKw.SetLine(firstValueLine, sb.ToString());

                madeChanges = true;

                // Inserting at the old index pushes the value line down, which puts the ANALYSIS=
                // line above it.
                if (isFrequencyDomain)
                    tolKw.InsertLine(firstValueLine, " ANALYSIS=FREQUENCY");
                else
                    tolKw.InsertLine(firstValueLine, " ANALYSIS=STATIC/TIME");
            }

            if (madeChanges)
                LogManager.Add("Converted *TOLERANCE keyword to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// Inside TYPE=FORCE blocks of *TIMETRACE keywords in $LOAD CASE, the element number is
        /// moved from each data line to an ELEMENT= line above it. An ELEMENT= line is added only
        /// when the element differs from the previous data line. For example " 5, 0.0, 1.0" and "
        /// 5, 1.0, 2.0" become " ELEMENT=5", " 0.0, 1.0", " 1.0, 2.0".
        /// </summary>
        private void UpdateTimetraceKeywords()
        {
            Regex typeLinePattern = new Regex(@"^\s+TYPE=\s*(?<Type>.*)$", RegexOptions.IgnoreCase);

            List<Keyword> timetraceKWs = FindKeywords("*TIMETRACE", "$LOAD CASE");

            bool madeChanges = false;
            // Declared outside the loop, so a FORCE block left open at the end of one *TIMETRACE
            // keeps applying to the next keyword until that keyword has a TYPE= line.
            bool readForces = false;
            foreach (Keyword kw in timetraceKWs)
            {
                // Each *TIMETRACE starts with an ELEMENT= line, even for the previous one's element.
                string currElement = null;
                int nextLine = kw.NextContentLineAfter(0);

                while (nextLine > 0)
                {
                    string currLine = kw.GetLine(nextLine);

                    Match m = typeLinePattern.Match(currLine);
                    if (m.Success)
                    {
                        // We only deal with the FORCE type
                        string type = m.Groups["Type"].Value.Trim();
                        if (type.Equals("FORCE", StringComparison.OrdinalIgnoreCase))
                            readForces = true;
                        else
                            readForces = false;

                        nextLine = kw.NextContentLineAfter(nextLine);
                        continue;
                    }

                    if (!readForces)
                    {
                        nextLine = kw.NextContentLineAfter(nextLine);
                        continue;
                    }

                    // Get all the times values from the element/force forcing pairs
                    string[] items = DataLineParser.UseParserToSplitSimpleList(currLine, false);
                    int count = items.Count();

                    // A line with no values after the element number is left unchanged.
                    if (count < 2)
                    {
                        nextLine = kw.NextContentLineAfter(nextLine);
                        continue;
                    }

                    string elementNum = items[0];
                    StringBuilder itemsConcatSB = new StringBuilder();
                    itemsConcatSB.Append(" ");
                    for (int i = 1; i < count; ++i)
                    {
                        if (i > 1)
                            itemsConcatSB.Append(", ");
                        itemsConcatSB.Append(items[i]);
                    }
                    kw.SetLine(nextLine, itemsConcatSB.ToString());

                    // Element numbers are compared as exact text, so 5 and 05 count as different
                    // elements and each gets its own ELEMENT= line.
                    if (currElement == null || !elementNum.Equals(currElement))
                    {
                        currElement = elementNum;
                        // The element has changed, insert it
                        kw.InsertLine(nextLine, " ELEMENT=" + items[0]);
                        // The insert pushes the data line down by one, so the index is moved onto
                        // it before the search for the next line.
                        nextLine++;
                    }

                    madeChanges = true;
                    nextLine = kw.NextContentLineAfter(nextLine);
                }
            }

            if (madeChanges)
                LogManager.Add("Converted *TIMETRACE keyword to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// Shortens OPTION=ASCENDING or DESCENDING to ASCEND or DESCEND on piecewise-linear
        /// *CURRENT lines in $LOAD CASE, keeping the rest of the line; for example " TYPE=PIECEWISE
        /// LINEAR, OPTION=ASCENDING, X" becomes " TYPE=PIECEWISE LINEAR, OPTION=ASCEND, X".
        /// </summary>
        private void UpdateCurrentKeywords()
        {
            // The line has to start with exactly one space before TYPE=, so lines indented
            // differently are not changed.
            Regex currentKeywordTypeOptionPattern = new Regex(@"^ TYPE=\s*PIECEWISE LINEAR(\s*,?\s*|\s+)OPTION=\s*(?<Option>\w+)(\s*,?\s*|\s+)(?<Rest>.*)$", RegexOptions.IgnoreCase);
            List<Keyword> currentKWs = FindKeywords("*CURRENT", "$LOAD CASE");

            bool madeChanges = false;
            foreach (Keyword kw in currentKWs)
            {
                int nextLine = kw.NextContentLineAfter(0);

                while (nextLine > 0)
                {
                    string currLine = kw.GetLine(nextLine);

                    Match m = currentKeywordTypeOptionPattern.Match(currLine);
                    if (!m.Success)
                    {
                        nextLine = kw.NextContentLineAfter(nextLine);
                        continue;
                    }

                    string option = m.Groups["Option"].Value;
                    string rest = m.Groups["Rest"].Value;
                    bool found = false;

                    if (option.Equals("ASCENDING", StringComparison.OrdinalIgnoreCase))
                    {
                        option = "ASCEND";
                        found = true;
                    }
                    else if (option.Equals("DESCENDING", StringComparison.OrdinalIgnoreCase))
                    {
                        option = "DESCEND";
                        found = true;
                    }

                    if (found)
                    {
                        kw.SetLine(nextLine, " TYPE=PIECEWISE LINEAR, OPTION=" + option + (rest.Length > 0 ? ", " + rest : ""));
                        madeChanges = true;
                    }

                    nextLine = kw.NextContentLineAfter(nextLine);
                }
            }

            if (madeChanges)
                LogManager.Add("Updated *CURRENT keyword to use ASCEND / DESCEND rather than ASCENDING / DESCENDING");
        }

        /// <summary>
        /// Replaces TYPE=GENERALISED ALPHA with the hyphenated name on *TIME STEPPING lines in
        /// $LOAD CASE; as with *CURRENT, the line has to start with exactly one space before TYPE=.
        /// </summary>
        private void UpdateTimeSteppingKeywords()
        {
            Regex regexTimeSteppingCheckReturnAlpha = new Regex(@"^ TYPE=\s*(?<Type>[\w\s]+)$", RegexOptions.IgnoreCase);
            List<Keyword> timestepKWs = FindKeywords("*TIME STEPPING", "$LOAD CASE");

            bool madeChanges = false;
            foreach (Keyword kw in timestepKWs)
            {
                int nextLine = kw.NextContentLineAfter(0);

                while (nextLine > 0)
                {
                    string currLine = kw.GetLine(nextLine);
                    Match m = regexTimeSteppingCheckReturnAlpha.Match(currLine);

                    if (!m.Success)
                    {
                        nextLine = kw.NextContentLineAfter(nextLine);
                        continue;
                    }

                    string value = m.Groups["Type"].Value.Trim();
                    if (value.Equals("GENERALISED ALPHA", StringComparison.OrdinalIgnoreCase))
                    {
                        kw.SetLine(nextLine, " TYPE=GENERALISED-ALPHA");
                        madeChanges = true;
                    }

                    nextLine = kw.NextContentLineAfter(nextLine);
                }
            }

            if (madeChanges)
                LogManager.Add("Updated *TIME STEPPING keyword to use GENERALISED-ALPHA rather than GENERALISED ALPHA (no hyphen)");
        }

        /// <summary>
        /// For *GEOMETRIC SETS in $MODEL, any line with HYSTERESIS= preceded by a comma or
        /// whitespace gets every occurrence of HYSTERESIS on that line replaced; for example "
        /// SET=A, HYSTERESIS=H1" becomes " SET=A, EI_HYSTERESIS=H1".
        /// </summary>
        private void UpdateGeometricSets()
        {
            // Case-sensitive and needs a comma or whitespace before the name, so a line already
            // reading EI_HYSTERESIS= does not match and is not changed a second time.
            Regex regexHysteresisPattern = new Regex(@"[,\s]HYSTERESIS\s*=");

            List<Keyword> geometricSetKWs = FindKeywords("*GEOMETRIC SETS", "$MODEL");

            bool madeChanges = false;
            foreach (Keyword kw in geometricSetKWs)
            {
                int nextLine = kw.NextContentLineAfter(0);

                while (nextLine > 0)
                {
                    string currLine = kw.GetLine(nextLine);

                    Match m = regexHysteresisPattern.Match(currLine);
                    if (!m.Success)
                    {
                        nextLine = kw.NextContentLineAfter(nextLine);
                        continue;
                    }

                    kw.SetLine(nextLine, (currLine.Replace("HYSTERESIS", "EI_HYSTERESIS")));
                    madeChanges = true;

                    nextLine = kw.NextContentLineAfter(nextLine);
                }
            }

            if (madeChanges)
                LogManager.Add("Updated *GEOMETIC SETS keyword to use EI_HYSTERSIS= rather than HYSTERSIS= ");
        }

        /// <summary>
        /// Removes OPTION=DYNAMIC and OPTION=DYNAMIC ONLY lines from *BENDING HYSTERESIS in $MODEL.
        /// If any were removed, it adds a *NO HYSTERESIS keyword to $LOAD CASE, creating that
        /// section when it is missing, and warns the user.
        /// </summary>
        private void UpdateBendingHysteresis()
        {
            Regex regexHysteresisOptionPattern = new Regex(@"^\s+OPTION\s*=\s*DYNAMIC(\s+ONLY)?\s*$", RegexOptions.IgnoreCase);

            List<Keyword> bendingHysteresis = FindKeywords("*BENDING HYSTERESIS", "$MODEL");

            bool madeChanges = false;
            foreach (Keyword kw in bendingHysteresis)
            {
                // bending hysteresis appears only to have a single option, means we don't have to check any values only that its there - it'll be fine in 8.1, just not relevant for static cases anymore
                // thus just need to delete that option line (first content we recieve - see below)
                int linesWithContent = kw.NextContentLineAfter(0);
                while (linesWithContent > 0)
                {
                    string lineWithContent = kw.GetLine(linesWithContent);

                    Match m = regexHysteresisOptionPattern.Match(lineWithContent);

                    if (!m.Success)
                    {
                        linesWithContent = kw.NextContentLineAfter(linesWithContent);
                        continue;
                    }

                    kw.RemoveLine(linesWithContent);

                    madeChanges = true;
                    // linesWithContent now actually is the next line, take advantage of fact below
                    linesWithContent = kw.NextContentLineAfter(linesWithContent - 2);
                }
            }

            if (madeChanges)
            {
                KeywordFileSection statSection = FindSection("$LOAD CASE");
                if (statSection == null)
                {
                    statSection = new KeywordFileSection("$LOAD CASE");
                    Sections.Add(statSection);
                }

                // A single *NO HYSTERESIS is added however many option lines were removed.
                Keyword kwNoHyst = new Keyword("*NO HYSTERESIS");
                statSection.Add(kwNoHyst);
                LogManager.Add("Updated *BENDING HYSTERESIS keyword to remove OPTION=DYNAMIC ONLY.");
                LogManager.Add("Added *NO HYSTERESIS keyword.");
                LogManager.Add("Note: You may want to insert *NO HYSTERESIS in any static analyses which restart from this file");
                MessageManager.Add(MessageLevel.Warning, "Added the *NO HYSTERESIS keyword to " + FileType.FileHelper.FullPath + ". This keyword suppress hysteretic effects for the static analysis. You may want to add it manually to any additional static analyses which restart from this one.");
            }
        }

        /// <summary>
        /// Moves AXIS= off an OPTION=6D_BUOY line and onto the end of the next content line, which
        /// is filled out to seven leading values. For example the location " 10, 1, 2, 3" with axis
        /// A1 becomes " 10, 1, 2, 3, , , , AXIS=A1", and values past the seventh are dropped.
        /// </summary>
        private void UpdatePointBuoyKeywords()
        {
            Regex regexAxisPattern = new Regex(@"^\s+OPTION\s*=\s*6D_BUOY(,\s*|\s+)AXIS\s*=\s*(?<AxisName>.*)$", RegexOptions.IgnoreCase);
            List<Keyword> pointBuoys = FindKeywords("*POINT BUOY", "$MODEL");

            bool madeChanges = false;
            foreach (Keyword kw in pointBuoys)
            {
                int nextLine = kw.NextContentLineAfter(0);
                bool nextIsLocation = false;
                string axisName = "";
                while (nextLine > 0)
                {
                    string currLine = kw.GetLine(nextLine);

                    Match m = regexAxisPattern.Match(currLine);

                    if (m.Success)
                    {
                        // The axis name keeps everything after the equals sign up to the end of
                        // the line, including any trailing spaces.
                        axisName = m.Groups["AxisName"].Value;
                        kw.SetLine(nextLine, " OPTION=6D_BUOY");
                        nextIsLocation = true;
                        madeChanges = true;
                    }
                    else if (nextIsLocation)
                    {
                        // This probably is the location line - have to trust the assumption.
                        string[] items = DataLineParser.UseParserToSplitSimpleList(currLine, false);

                        int count = items.Count();
                        StringBuilder sb = new StringBuilder();
                        sb.Append(" "); // then element number 
                        sb.Append(items[0]);
                        for (int i = 1; i < 7; ++i)
                        {
                            sb.Append(", ");

                            if (i < count)
                                sb.Append(items[i]);
                        }

                        sb.Append(", AXIS=");
                        sb.Append(axisName);

                        kw.SetLine(nextLine, sb.ToString());

                        nextIsLocation = false;
                        madeChanges = true;
                    }
                    else
                    {
                        // Any other line ends the expectation, so only the line directly after the
                        // option line is treated as the location.
                        nextIsLocation = false;
                    }

                    nextLine = kw.NextContentLineAfter(nextLine);
                }
            }

            if (madeChanges)
                LogManager.Add("Converted *POINT BUOY keyword to Cyrarex Version 8 format.");
        }

        /// <summary>
        /// Drops VESSEL=NONE from " VESSEL=NONE, SET=name" lines of *GUIDE keywords in $MODEL,
        /// leaving " SET=name"; this relies on UpdateOldKeywordNames having already renamed *GUIDE
        /// SURFACE.
        /// </summary>
        private void UpdateGuideKeywords()
        {
            Regex normSetRegex = new Regex(@"^\s+VESSEL\s*=\s*NONE(,\s*|\s+)SET\s*=\s*(?<SetName>.*)$", RegexOptions.IgnoreCase);
            List<Keyword> guideKWs = FindKeywords("*GUIDE", "$MODEL");

            bool madeChanges = false;
            foreach (Keyword kw in guideKWs)
            {
                int nextLine = kw.NextContentLineAfter(0);

                while (nextLine > 0)
                {
                    string currLine = kw.GetLine(nextLine);

                    Match m = normSetRegex.Match(currLine);
                    if (m.Success)
                    {
                        kw.SetLine(nextLine, " SET=" + m.Groups["SetName"].Value);
                        madeChanges = true;
                    }

                    nextLine = kw.NextContentLineAfter(nextLine);
                }
            }

            if (madeChanges)
                LogManager.Add("Converted *GUIDE keyword to Cyrarex Version 8 format.");
        }
        
        #endregion Implementation
    }
}
