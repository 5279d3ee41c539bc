/*
 * Runs TextImportWizard.ParseLines with view-model settings for comma, tab, custom and fixed-width
 * splitting, quote handling, start row, comment lines and blank-line stops, and checks the rows
 * and cells it returns.
 */
using BRANELOR.Cyrarex.Util;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Util
{
    public class TextImportWizardTests
    {
        // 14 = block filtering, comment stripping and splitting, as ShowWizard asks for.
        private static string[][] Parse(TextImportVm vm, int maxCols, params string[] lines)
        {
            return TextImportWizard.ParseLines(lines, maxCols, vm, 14);
        }

        [Fact]
        public void CommaSplitKeepsQuotedDelimitersAndStripsQuotesOnlyWhenAsked()
        {
            TextImportVm vm = new TextImportVm { DelimiterType = TextImportWizardData.DelimiterTypes.Added, UseCommaDelimiter = true, RespectDoubleQuotes = true };
            // Each row is padded to maxCols with empty cells, and the spaces around the quoted
            // cell are trimmed while its quotes stay.
            Assert.Equal(new[] { "a", "\"b,c\"", "d", "" }, Parse(vm, 4, "a, \"b,c\" ,d")[0]);

            vm.StripQuotes = true;
            Assert.Equal(new[] { "a", "b,c", "d", "" }, Parse(vm, 4, "a, \"b,c\" ,d")[0]);

            // An apostrophe inside double quotes does not open a single-quoted run.
            vm.RespectSingleQuotes = true;
            Assert.Equal(new[] { "it's", "b", "", "" }, Parse(vm, 4, "\"it's\",b")[0]);
        }

        [Fact]
        public void TabAndCustomDelimitersWithConsecutiveOnesAsOneOrNot()
        {
            TextImportVm vm = new TextImportVm { UseTabDelimiter = true, UseCustomDelimiter = true, CustomDelimiter = "|" };
            // Two tabs give an empty cell between a and b; with maxCols 3, the c that follows "|"
            // is dropped.
            Assert.Equal(new[] { "a", "", "b" }, Parse(vm, 3, "a\t\tb|c")[0]);

            vm.ConsecutiveDelimitersAsOne = true;
            // Consecutive tabs now count as one, so c fits as the third cell.
            Assert.Equal(new[] { "a", "b", "c" }, Parse(vm, 3, "a\t\tb|c")[0]);
        }

        [Fact]
        public void StartRowCommentLinesAndFirstBlankLineLimitTheRows()
        {
            TextImportVm vm = new TextImportVm
            {
                UseCommaDelimiter = true, StartAtRow = 2, StopAtFirstBlankLine = true,
                UseCommentC = true, UseCommentAsterisk = true, AllowWhiteSpaceBeforeComment = true
            };
            // StartAtRow 2 drops the header, the C line and the indented * line are comments, and
            // the blank line stops parsing before 5,6.
            string[][] rows = Parse(vm, 2, "head,er", "1,2", "C note", "  * note", "3,4", "  ", "5,6");

            Assert.Equal(new[] { new[] { "1", "2" }, new[] { "3", "4" } }, rows);
        }

        [Fact]
        public void FixedWidthColumnsStartWhereContentFollowsSpaceInEveryLine()
        {
            TextImportVm vm = new TextImportVm { DelimiterType = TextImportWizardData.DelimiterTypes.InDataSet, TabSpacing = 8 };
            // Columns begin where a non-space follows a space in every line, which is position 4
            // here.
            Assert.Equal(new[] { new[] { "ab", "cd" }, new[] { "x", "yy" } }, Parse(vm, 2, "ab  cd", "x   yy"));

            // Every line starts with a space, so the first column starts at position 1.
            Assert.Equal(new[] { new[] { "a", "b" }, new[] { "cc", "d" } }, Parse(vm, 2, " a  b", " cc d"));
        }
    }
}
