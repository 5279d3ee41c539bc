/*
 * Each test feeds a small V7 keyword text to V7Files.Convert with a factory that builds the
 * keyword-file class for its extension, then compares the whole V8 text or its ends. Together they
 * cover the order in which sections are written and how include directives are written. They also
 * cover moving data into element sets and renaming set names that clash, merging repeated
 * keywords, and writing numbers independently of the culture. The GUI generator is internal and is
 * called through reflection.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using BRANELOR.Cyrarex.ProjectImporter;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Importer
{
    // Lines are joined with '|' in both the V7 input and the expected V8 text.
    // LogManager and the conversions' shared state are static: the classes that use them run one at a time.
    [Collection("Importer")]
    public class ConversionTests
    {
        [Fact]
        public void GuiFileGivesItsKeywordFileThroughTheGenerator()
        {
            string gui = Path.Combine(V7Files.NewFolder(), "run1.gui");
            File.WriteAllText(gui, "*PRINT\n 10, 5\n");
            MethodInfo generate = typeof(KeywordFile).Assembly.GetType("BRANELOR.Cyrarex.ProjectImporter.GUIFileGenerator")
                .GetMethod("GenerateKeywordFiles", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null);
            // The generator returns the paths it wrote: here one file, named like the .gui file
            // with a .key extension, holding the same text.
            List<string> paths = (List<string>)generate.Invoke(null, new object[] { gui });
            Assert.Equal(new[] { Path.ChangeExtension(gui, ".key") }, paths);
            Assert.Equal("*PRINT\n 10, 5\n", File.ReadAllText(paths[0]));
            // A .gui path that does not exist gives an empty list, not an exception.
            Assert.Empty((List<string>)generate.Invoke(null, new object[] { gui + ".gui" }));
        }

        [Fact]
        public void SectionsAreWrittenInV8Order()
        {
            string v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "*PRINT| 10, 5|*GUIDE SURFACE| VESSEL=NONE, SET=G1");
            // *GUIDE SURFACE becomes *GUIDE in $MODEL, and $MODEL is written before $LOAD CASE
            // even though *PRINT came first; "10, 5" becomes START=10, INCREMENT=5.
            Assert.Equal("$MODEL|*GUIDE| SET=G1|$LOAD CASE|*PRINT| START=10, INCREMENT=5|", v8);
        }

        [Fact]
        public void IncludesOfAFileWithNoSectionsStayDirectives()
        {
            string v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "*INCLUDE| FILE=/a.inc|*PRINT| 10, 5");
            // The include is kept as a #INCLUDE line carrying the FILE path, at the end of the
            // output.
            Assert.EndsWith("|#INCLUDE /a.inc|", v8);
        }

        [Fact]
        public void DatabaseElementsWithNoSetBecomeAnElementSet()
        {
            string v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "*DATABASE| TIME=ALL| ELEMENTS| 1, 10");
            // The element list goes into an *ELEMENT SETS entry named DatabaseContents in $MODEL,
            // and *DATABASE CONTENT refers to it by that name.
            Assert.Equal("$MODEL|*ELEMENT SETS| SET=DatabaseContents| 1, 10|$LOAD CASE|*DATABASE| TIME=ALL|*DATABASE CONTENT| SET=DatabaseContents|", v8);
        }

        [Fact]
        public void SptKeepsOneTimeKeywordWithTheFirstStartAndEnd()
        {
            // The first *TIME has no START or END, the second gives END=20 and the third gives
            // START=10 and END=30.
            string v8 = V7Files.Convert(ft => new SptKeywordFile(ft, null), ".spt", "*TIME| 0|*TIME| END=20|*TIME| START=10| END=30");
            // The output keeps START=10 and END=20, the first value seen for each, and the restart
            // file takes its name from run1.
            Assert.Equal("$SUMMARY POSTPROCESSING|*TIME| START=10| END=20|*RESTART| LAST=run1.keyx|", v8);
        }

        [Fact]
        public void ObsoleteElementSetsKeepOtherSetsAndNeedNoAssociatedSection()
        {
            // Here S1 is used twice under *ELEM GEOM, and *GEOMETRIC SETS already holds S1 and
            // S10.
            string v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "*ELEM GEOM| SET=S1| 1, 10| SET=S1| 11, 20|*GEOMETRIC SETS| SET=S1| 1| SET=S10| 2");
            // In the expected text the second S1 element set and the geometric set S1 are both
            // written as S11, with "1" appended; S10 is left as it was.
            Assert.Equal("$MODEL|*GEOMETRIC SETS| SET=S11| 1| SET=S10| 2|*ELEMENT SETS| SET=S1| 1, 10| SET=S11| 11, 20|", v8);
            v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "*GUIDE SURFACE| VESSEL=NONE, SET=G1|*ELEM DAMP| SET=D+1| 1, 10| SET=D+1| 11, 20");
            // With only a guide and element sets, no $LOAD CASE is written, and the repeated D+1
            // becomes D+11.
            Assert.Equal("$MODEL|*GUIDE| SET=G1|*ELEMENT SETS| SET=D+1| 1, 10| SET=D+11| 11, 20|", v8);
        }

        [Fact]
        public void CommentAboveASectionLeftWithNoKeywordsIsKept()
        {
            string v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "C kept|$LOAD CASE|*GUIDE SURFACE| VESSEL=NONE, SET=G1");
            // $LOAD CASE is left empty once *GUIDE moves to $MODEL, yet the comment line above it
            // is still written, after the $MODEL content.
            Assert.Equal("$MODEL|*GUIDE| SET=G1|C kept|", v8);
        }

        [Fact]
        public void EachTimetraceStartsWithItsElement()
        {
            string v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "*TIMETRACE| TYPE=FORCE| 5, 1.0, 2.0|*TIMETRACE| TYPE=FORCE| 5, 3.0, 4.0");
            // The leading 5 of each data line becomes an ELEMENT=5 line after TYPE, and the two
            // keywords are merged into one *TIMETRACE.
            Assert.Equal("$LOAD CASE|*TIMETRACE| TYPE=FORCE| ELEMENT=5| 1.0, 2.0| TYPE=FORCE| ELEMENT=5| 3.0, 4.0|", v8);
        }

        [Fact]
        public void PyDepthIsWrittenWithAPointWhateverTheCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The comma is the decimal separator in de-DE, so a culture-bound number would be
            // written as -10,5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string v8 = V7Files.Convert(ft => new KeyKeywordFile(ft, null), ".key", "*NODE| 1, 10.5, 0.0|*P-Y| NODE=1| 1.0, 2.0");
                // DEPTH is the negated second value of node 1, 10.5, giving -10.5, and the keyword
                // gets SET=ALL.
                Assert.Equal("$PREPROCESSOR|*NODE| 1, 10.5, 0.0|$MODEL|*P-Y| SET=ALL| DEPTH=-10.5| 1.0, 2.0|", v8);
            }
            finally
            {
                // The culture is restored in finally so later tests on this thread keep the
                // original one.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PstMovesStartEndAfterTheTypeLineInEachTimetrace()
        {
            string v8 = V7Files.Convert(ft => new PstKeywordFile(ft, null), ".pst", "*TIMETRACE| TYPE=TENSION| 1, 2|*TIMETRACE| START=0, END=10| TYPE=TENSION| 3, 4");
            // START=0, END=10 came before TYPE in the input and is written after the TYPE line in
            // the output.
            Assert.Equal("$DATABASE POSTPROCESSING|*TIMETRACE| TYPE=TENSION| 1, 2| TYPE=TENSION| START=0, END=10| 3, 4|*RESTART| LAST=run1.keyx|", v8);
        }

        [Fact]
        public void SptConvertsTheAxisVectorPairAfterAnOldLabelLine()
        {
            string v8 = V7Files.Convert(ft => new SptKeywordFile(ft, null), ".spt", "*AXIS/VECTORS| 1| NAME=V1| DATA=1, 0, 0");
            // The label line "1" is dropped, NAME=V1 becomes VECTOR=V1, the DATA values become a
            // plain data line, and the keyword is renamed *AXIS/VECTOR.
            Assert.Equal("$SUMMARY POSTPROCESSING|*AXIS/VECTOR| VECTOR=V1| 1, 0, 0|*RESTART| LAST=run1.keyx|", v8);
        }
    }
}
