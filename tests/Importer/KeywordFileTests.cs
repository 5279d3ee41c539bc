/*
 * Converts one V7 file of each module type into its V8 section and checks the text. Each test
 * covers how that module moves, renames, rebuilds or comments out keywords, and which restart file
 * it names. The .his and .fil cases also write a second file, of the extension passed after the
 * main text, which the conversion reads alongside the main file.
 */
using BRANELOR.Cyrarex.ProjectImporter;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Importer
{
    // Lines are joined with '|' in both the V7 input and the expected V8 text.
    // LogManager and the conversions' shared state are static: the classes that use them run one at a time.
    [Collection("Importer")]
    public class KeywordFileTests
    {
        [Fact]
        public void KeyMovesKeywordsToModelAndLoadCaseAndConvertsObsoleteOnes()
        {
            string v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "*GUIDE SURFACE| VESSEL=NONE, SET=G1|*PRINT| 10, 5|*ELEM GEOM| SET=S1| 1, 10|*ARTICULATION| 3, 0.0| 4, 0.5");
            // Element 3 with angle 0.0 becomes a *HINGE, while element 4 with 0.5 becomes a *FLEX
            // JOINT with ELEMENT=4, a "0, 0" line, TYPE=LINEAR and 0.5. The flex joint is written
            // before the hinge.
            Assert.Equal("$MODEL|*GUIDE| SET=G1|*FLEX JOINT| ELEMENT=4| 0, 0| TYPE=LINEAR| 0.5|*HINGE| 3|*ELEMENT SETS| SET=S1| 1, 10|"
                + "$LOAD CASE|*PRINT| START=10, INCREMENT=5|", v8);
        }

        [Fact]
        public void KymRenamesDisplacedToRestartAndCommentsOutUnknownKeywords()
        {
            string v8 = V7Files.Convert(ft => new KymKeywordFile(ft, null), ".kym", "*DISPLACED| LAST=run0|*BOGUS| 1");
            // An unknown keyword is kept only as comments: two header lines, then each of its
            // lines prefixed with "C ".
            Assert.Equal("$MODES|*RESTART| LAST=run0|C Unsupported Content|C Unsupported Keyword|C *BOGUS|C  1|", v8);
        }

        [Fact]
        public void PmoDropsModeShapePlotsAndRestartsFromTheModesFile()
        {
            string v8 = V7Files.Convert(ft => new PmoKeywordFile(ft, null), ".pmo", "*PLOT| TYPE=MODE SHAPE| 1, 2| TYPE=CURVATURE| 3");
            // The MODE SHAPE block is dropped together with its data line. The restart file uses
            // the dash form run1-kym.keyx, because it names the modes file, not a .key file.
            Assert.Equal("$MODES POSTPROCESSING|*PLOT| TYPE=CURVATURE| 3|*RESTART| LAST=run1-kym.keyx|", v8);
        }

        [Fact]
        public void PstRemovesStructureTypeRenamesRaoAndCommentsOutViewpoint()
        {
            string v8 = V7Files.Convert(ft => new PstKeywordFile(ft, null), ".pst", "*SNAPSHOT| TYPE=STRUCTURE| 1| TYPE=TENSION|*RAO,OPTION=H| 1, 2|*VIEWPOINT| 1, 2");
            Assert.Contains("C Obsolete Keyword|", v8);
            // TYPE=STRUCTURE is dropped with its data, and OPTION=H moves from the keyword line to
            // after the data. *VIEWPOINT appears only as an Obsolete Keyword comment, after the
            // restart line.
            Assert.StartsWith("$DATABASE POSTPROCESSING|*SNAPSHOT| TYPE=TENSION|*RAO| 1, 2| OPTION=H|*RESTART| LAST=run1.keyx|", v8);
        }

        [Fact]
        public void SptRewritesTimeAndParaIntoSummarySection()
        {
            string v8 = V7Files.Convert(ft => new SptKeywordFile(ft, null), ".spt", "*TIME| START=10| END=20|*PARA| TYPE=1| DATA1=5| PLOT=yes");
            // TYPE=1 selects *PARA MOTION, the TYPE line itself is not written, and the PLOT value
            // is upper-cased.
            Assert.Equal("$SUMMARY POSTPROCESSING|*TIME| START=10| END=20|*PARA MOTION| DATA1=5| PLOT=YES|*RESTART| LAST=run1.keyx|", v8);
        }

        [Fact]
        public void ClrRebuildsFixedLinesAsClearKeywords()
        {
            string v8 = V7Files.Convert(ft => new ClrKeywordFile(ft, null), ".clr", "Riser clearance|2 \"D2\" \"D3\"|SNAPSHOT|100.0 0.5 0.6 10|1 20|21 40");
            Assert.Equal("$CLEAR|*NAME| Riser clearance|*DATABASE| DATABASE_1=D2, DATABASE_2=D3|*ANALYSIS TYPE| TYPE=SNAPSHOT| 100.0, 10|"
                + "*ELEMENT SETS| 1, 20, 0.5| 21, 40, 0.6|", v8);
        }

        [Fact]
        public void HisTurnsTheFilListIntoSeastateFiles()
        {
            string v8 = V7Files.Convert(ft => new HisKeywordFile(ft, null), ".his", "*PLOT| 1", ".fil", "a.wav|60|\"b.wav\"|40");
            // The companion file alternates file and percent lines. a.wav gains quotes, while
            // "b.wav" keeps its own and is not quoted twice.
            Assert.StartsWith("$HISTOGRAM|*SEASTATE FILES| FILE=\"a.wav\"| PERCENT=60| FILE=\"b.wav\"| PERCENT=40|", v8);
            // *PLOT has no counterpart in the histogram section, so it ends up as an Unsupported
            // Keyword comment block.
            Assert.EndsWith("|C Unsupported Content|C Unsupported Keyword|C *PLOT|C  1|", v8);
        }

        [Fact]
        public void FilSplitsHotSpotsIntoSetsAndFatigueData()
        {
            string v8 = V7Files.Convert(ft => new FilKeywordFile(ft, null), ".fil", "a.wav|100", ".txt", "*HOT SPOTS| SET=A1, STRESS=AXIAL| 12, NODE=1|*S-N CURVE| SET=C1| TYPE=USER");
            // From "12, NODE=1", NODE=1 becomes its own line before 12. *FATIGUE DATA gets CURVE
            // named after the set, SCF=1.0 and three empty trailing fields, and the S-N curve's
            // SET=C1 becomes CURVE=C1.
            Assert.Equal("$LIFEFREQUENCY|*SEASTATE FILES| FILE=\"a.wav\"| PERCENT=100|*S-N CURVE| CURVE=C1, TYPE=USER|"
                + "*HOT SPOT SETS| SET=A1| NODE=1| 12|*FATIGUE DATA| SET=A1| CURVE=A1, SCF=1.0, STRESS=AXIAL, , , |", v8);
        }

        [Fact]
        public void LftBuildsHotSpotSetsAndHistogramDataInLifetimeFatigue()
        {
            string v8 = V7Files.Convert(ft => new LftKeywordFile(ft, null), ".lft", "*HOT SPOT DATA| SET=B1, HISTOGRAM=YES, LOCATION=2| 5, NODE=ALL|*HISTOGRAM| 20");
            // NODE=ALL is written as NODE=4 and *HISTOGRAM 20 becomes RANGE=20; HISTOGRAM=YES
            // leads to a *HISTOGRAM DATA entry for set B1 with LOCATION=2.
            Assert.Equal("$LIFETIME FATIGUE|*HOT SPOT SETS| SET=B1| NODE=4| 5|*HISTOGRAM DATA| RANGE=20| SET=B1, LOCATION=2|", v8);
        }
    }
}
