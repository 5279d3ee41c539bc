/*
 * Turns raw text lines into a jagged grid of strings, either through a three-page wizard dialog or
 * directly from view-model settings. GetPreviewText runs up to four steps, each chosen by a bit in
 * a flag: it keeps a block of rows, drops comment lines, splits each line into maxCols cells, and
 * can prepend each row's original 1-based line number. Splitting uses one of two modes. In
 * delimited mode it scans characters with quote awareness; in fixed-width mode it finds column
 * starts where every line has whitespace at the same positions. ShowWizard applies every step
 * except row numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using BRANELOR.Cyrarex.Util.IO;

[assembly: InternalsVisibleTo("BRANELOR.Cyrarex.Tests")]

namespace BRANELOR.Cyrarex.Util
{
    public static class TextImportWizard
    {
        /// <summary>
        /// Bit flags that are ORed into operationAllRulesFlag; each set bit turns on one step of
        /// GetPreviewText.
        /// </summary>
        private const int AddRowsOperation = 1;
        private const int BlockFilteringOperation = 2;
        private const int StripCommentsOperation = 4;
        private const int SplitOperation = 8;

        /// <summary>
        /// Returns null if the dialog is cancelled or if building or showing it throws; in the
        /// second case the error text is shown in a message box.
        /// </summary>
        public static string[][] ShowWizard(string[] lines, int maxCols)
        {
            try
            {
                TextImportVm vm = new TextImportVm();

                WizardPage[] pages = new WizardPage[]
                {
                    new TextImportWizardPage0(lines),
                    new TextImportWizardPage1(lines, maxCols),
                    new TextImportWizardPage2(lines, maxCols)
                };

                WizardDialog w = new WizardDialog(vm, pages, "Conclusion")
                {
                    Title = "Import Wizard",
                    Owner = Application.Current.MainWindow,
                    Icon = Application.Current.MainWindow.Icon,
                    Width = 900,
                    Height = 700
                };

                if (w.ShowDialog() == true)
                {
                    // The vm has been filled in by the wizard pages; the result does not include
                    // the row-number column because AddRowsOperation is left out.
                    return TextImportWizard.ParseLines(lines, maxCols, vm, BlockFilteringOperation | StripCommentsOperation | SplitOperation);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message + ".");
            }

            return null;
        }

        /// <summary>
        /// Reads every setting from the view model and passes them to GetPreviewText in order,
        /// along with the caller's flag.
        /// </summary>
        internal static string[][] ParseLines(IEnumerable<string> lines, int maxCols, TextImportVm vm, int allRulesFlag)
        {
            return GetPreviewText(
                lines,
                maxCols,
                vm.AllLineMode,
                vm.StartAtRow,
                vm.StopAtFirstBlankLine,
                vm.UseCommentC,
                vm.UseCommentAsterisk,
                vm.UseCommentDollar,
                vm.UseCommentForwardSlashes,
                vm.UseCommentCustom,
                vm.CustomCommentString,
                vm.AllowWhiteSpaceBeforeComment,
                vm.RespectDoubleQuotes, 
                vm.RespectSingleQuotes,
                vm.StripQuotes,
                vm.UseSpaceDelimiter,
                vm.UseTabDelimiter,
                vm.UseCommaDelimiter,
                vm.UseSemicolonDelimiter,
                vm.UseCustomDelimiter,
                vm.CustomDelimiter,
                vm.ConsecutiveDelimitersAsOne,
                vm.TabSpacing,
                allRulesFlag
            );
        }

        /// <summary>
        ///  The order or operations is as follows
        /// 
        ///  1) Ignore beginning (if StartAtRow > 0)
        ///  2) Ignore lines (if StopAtFirstBlankLine == true)
        ///  3) Ignore comments (if UseC==true || UseAsterisk==true || UseDollar==true || UseForwardSlashes==true || (UseCustom==true && CustomComment!=null)
        ///  4) Do any splits
        /// </summary>
        internal static string[][] GetPreviewText(
            IEnumerable<string> lines, 
            int maxCols, 
            TextImportVm.LineMode allLineMode,
            int StartAtRow,
            bool StopAtFirstBlankLine,
            bool useCommentC,
            bool useCommentAsterisk,
            bool useCommentDollar,
            bool useCommentForwardSlashes,
            bool useCommentCustom,
            string customCommentString,
            bool allowWhiteSpaceBeforeComment,
            bool respectDoubleQuotes, 
            bool respectSingleQuotes,
            bool stripQuotes,
            bool useSpaceDelimiter,
            bool useTabDelimiter,
            bool useCommaDelimiter,
            bool useSemicolonDelimiter,
            bool useCustomDelimiter,
            string customDelimiter,
            bool consecutiveDelimitersAsOne,
            int tabSpacing,
            int operationAllRulesFlag)
        { 
            // Lines are copied, so the filtering steps below can replace the lists without
            // touching the caller's sequence.
            List<string> allLines = new List<string>(lines);
            List<int> rowsI = new List<int>();
            string[][] columns = null;

            for (int r = 0; r < allLines.Count; r++)
            {
                // rowsI stays aligned with allLines through every filter, so each surviving line
                // keeps its original 1-based line number.
                rowsI.Add(r + 1);   // 1 based
            }

            if ((operationAllRulesFlag & BlockFilteringOperation) == BlockFilteringOperation)
            {
                // A StartAtRow of 0, or one beyond the line count, skips block filtering, and
                // every line is kept.
                if (StartAtRow > 0 && StartAtRow <= allLines.Count)
                {
                    // Without a blank-line stop, the block runs to the end; with 10 lines and
                    // StartAtRow 3, s is 8, which keeps rows 3 to 10.
                    int s = allLines.Count - (StartAtRow - 1);

                    if (StopAtFirstBlankLine)
                    {
                        Regex atFirstBlankLine = new Regex(@"^\s*$");
                        // The scan begins at the row after the start row, so the start row itself
                        // is never treated as the stopping blank line.
                        for (int r = StartAtRow; r < allLines.Count; r++)
                        {
                            if (atFirstBlankLine.IsMatch(allLines[r]))
                            {
                                // With StartAtRow 3 and the first blank at index 5 (row 6), s = 5
                                // + 1 - 3 = 3, which keeps rows 3 to 5 and excludes the blank
                                // line.
                                s = r + 1 - StartAtRow;
                                break;
                            }
                        } 
                    }

                    // Both lists are cut with the same range, which keeps row numbers paired with
                    // their lines.
                    allLines = allLines.GetRange(StartAtRow - 1, s);
                    rowsI = rowsI.GetRange(StartAtRow - 1, s);
                }
            }

            if ((operationAllRulesFlag & StripCommentsOperation) == StripCommentsOperation)
            {
                // Passed by ref because StripComments replaces both lists with new, filtered ones.
                StripComments(ref allLines, ref rowsI, useCommentC, useCommentAsterisk, useCommentDollar, useCommentForwardSlashes, customCommentString, allowWhiteSpaceBeforeComment, useCommentCustom);
            }

            if ((operationAllRulesFlag & SplitOperation) == SplitOperation)
            {
                // Every row gets exactly maxCols slots, and the parsers write into these arrays in
                // place.
                columns = new string[allLines.Count][];
                for (int i = 0; i < allLines.Count; i++)
                {
                    columns[i] = new string[maxCols];
                }

                // If the mode is neither Delimited nor FixedWidth, the rows stay allocated but
                // every cell is null.
                if (allLineMode == TextImportVm.LineMode.Delimited)
                {
                    ParseDataLinesByCharacters(allLines, maxCols, useSpaceDelimiter, useTabDelimiter, useCommaDelimiter, useSemicolonDelimiter, useCustomDelimiter, customDelimiter, respectDoubleQuotes, respectSingleQuotes, stripQuotes, consecutiveDelimitersAsOne, columns);
                }
                else if (allLineMode == TextImportVm.LineMode.FixedWidth)
                {
                    ParseDataLinesBySplits(allLines, maxCols, tabSpacing, respectDoubleQuotes, respectSingleQuotes, stripQuotes, columns);
                }
            }
            else
            {
                // With splitting off, each row holds its whole line as a single cell.
                columns = new string[allLines.Count][];
                for (int i = 0; i < allLines.Count; i++)
                {
                    columns[i] = new string[1];
                    columns[i][0] = allLines[i];
                }
            }

            // Row numbering shifts each row's cells right by one and puts the original line number
            // in cell 0, so every row has maxCols + 1 entries.
            if ((operationAllRulesFlag & AddRowsOperation) == AddRowsOperation)
            {
                string[][] result = new string[allLines.Count()][];

                for (int r = 0; r < allLines.Count; r++)
                {
                    result[r] = new string[maxCols + 1];
                    // For example, a line that was the seventh in the input shows "7" here, even
                    // after earlier rows have been filtered out.
                    result[r][0] = string.Format("{0}", rowsI[r]);

                    for (int c = 0; c < maxCols; c++)
                    {
                        result[r][c + 1] = columns[r][c];
                    }
                }

                return result;
            }

            return columns;
        }

        private static void StripComments(ref List<string> lines, ref List<int> rowsI, bool useCommentC, bool useCommentAsterisk, bool useCommentDollar, bool useCommentForwardSlashes, string customCommentString, bool allowWhiteSpaceBeforeComment, bool useCommentCustom)
        {
            // If no comment marker is active (including a custom marker that is blank), the lists
            // are left as they were.
            if (useCommentC || useCommentAsterisk || useCommentDollar || useCommentForwardSlashes || (useCommentCustom && !string.IsNullOrWhiteSpace(customCommentString)))
            {
                List<string> newLines = new List<string>();
                List<int> newRowsI = new List<int>();

                StringBuilder sb = new StringBuilder();
                // The pattern is anchored at the line start, so only lines that begin with a
                // marker are dropped; markers that appear later in a line have no effect.
                sb.Append('^');
                if (allowWhiteSpaceBeforeComment)
                {
                    sb.Append(@"\s*");
                }
                sb.Append('(');

                bool somethingAlreadyAdded = false;

                // Because the match ignores case, choosing C drops every line that begins with "C"
                // or "c", such as "c note" and also "Count".
                if (useCommentC) { sb.Append('C'); somethingAlreadyAdded = true; }
                if (useCommentAsterisk) { if (somethingAlreadyAdded) sb.Append('|'); sb.Append(@"\*"); somethingAlreadyAdded = true; }
                if (useCommentDollar) { if (somethingAlreadyAdded) sb.Append('|'); sb.Append(@"\$"); somethingAlreadyAdded = true; }
                if (useCommentForwardSlashes) { if (somethingAlreadyAdded) sb.Append('|'); sb.Append(@"//"); somethingAlreadyAdded = true; }
                // Example: C with // and leading whitespace allowed gives ^\s*(C|//); a custom
                // marker is escaped, so "#!" is matched literally.
                if (useCommentCustom && !string.IsNullOrWhiteSpace(customCommentString)) { if (somethingAlreadyAdded) sb.Append('|'); sb.Append(Regex.Escape(customCommentString)); }

                sb.Append(')');

                Regex commentRegex = new Regex(sb.ToString(), RegexOptions.IgnoreCase);

                for (int i = 0; i < lines.Count; i++)
                {
                    // Lines that do not match are kept, together with their row numbers, in their
                    // original order.
                    if (!commentRegex.IsMatch(lines[i]))
                    {
                        newLines.Add(lines[i]);
                        newRowsI.Add(rowsI[i]);
                    }
                }

                lines = newLines;
                rowsI = newRowsI;
            }
        }

        private static void ParseDataLinesBySplits(List<string> dataLines, int maxCols, int tabSpacing, bool respectDoubleQuotes, bool respectSingleQuotes, bool stripQuotes, string[][] result)
        {
            // Tabs are handled before column starts are found, because IdentifyColumnStarts relies
            // on character positions.
            BRANELOR.Cyrarex.Util.IO.CommonOperations.RemoveTabs(dataLines, tabSpacing);

            // "column starts" are determined solely by empty space.
            // first determine where columns starts as the user has to reference the column number when splitting
            List<int> columnStarts = IdentifyColumnStarts(dataLines, respectDoubleQuotes, respectSingleQuotes);

            for (int r = 0; r < dataLines.Count; r++)
            {
                for (int v = 0; v < maxCols; v++)
                {
                    if (v < columnStarts.Count)
                    {
                        // Every row is cut at the same positions, which come from all the lines
                        // together.
                        int start = columnStarts[v];
                        // The last column runs to the end of the line, and any other column runs
                        // up to the next start.
                        int end = v == (columnStarts.Count - 1) ? dataLines[r].Length : columnStarts[v + 1];

                        // Example: with starts [0,6] and "abc   def", column 0 is "abc   " and
                        // column 1 becomes "def" through the next branch, because its end equals
                        // the length.
                        if (start < dataLines[r].Length && end < dataLines[r].Length)
                        {
                            result[r][v] = dataLines[r].Substring(start, end - start);
                        }
                        else if (start < dataLines[r].Length)
                        {
                            result[r][v] = dataLines[r].Substring(start, dataLines[r].Length - start);
                        }
                        else
                        {
                            result[r][v] = string.Empty;
                        }
                    }
                    else
                    {
                        result[r][v] = string.Empty;
                    }

                    // Quote stripping trims spaces and both quote kinds from the ends of the cell;
                    // otherwise, only whitespace is trimmed.
                    if (stripQuotes)
                    {
                        result[r][v] = result[r][v].Trim(' ', '\'', '"');
                    }
                    else
                    {
                        result[r][v] = result[r][v].Trim();
                    }
                }
            }
        }

        private static void ParseDataLinesByCharacters(List<string> dataLines, int maxCols, bool useSpaceDelimiter, bool useTabDelimiter, bool useCommaDelimiter, bool useSemicolonDelimiter, bool useCustomDelimiter, string customDelimiter, bool respectDoubleQuotes, bool respectSingleQuotes, bool stripQuotes, bool consecutiveDelimitersAsOne, string[][] result)
        {
            // do this so we do not have to use lots of string comparisons
            List<char> delimiters = new List<char>();
            // Only delimiters that are switched on are added, so with none selected each line
            // becomes one cell, trimmed or stripped.
            if (useSpaceDelimiter) delimiters.Add(' ');
            if (useTabDelimiter) delimiters.Add('\t');
            if (useCommaDelimiter) delimiters.Add(',');
            if (useSemicolonDelimiter) delimiters.Add(';');
            // Each character of the custom string becomes its own delimiter: "|:" splits on both
            // '|' and ':', not on the two-character sequence.
            if (useCustomDelimiter && !string.IsNullOrWhiteSpace(customDelimiter)) delimiters.AddRange(customDelimiter.ToCharArray());

            for (int li = 0; li < dataLines.Count; li++)
            {
                char[] lc = dataLines[li].ToCharArray();

                StringBuilder word = new StringBuilder();
                int wordsFound = 0;

                bool inDoubleQuotes = false;
                bool inSingleQuotes = false;

                for (int ci = 0; ci < lc.Length; ci++)
                {
                    // Quote characters toggle the in-quote state but stay in the word; inside one
                    // kind of quote the other kind is plain text. An unclosed quote turns off
                    // splitting for the rest of the line.
                    if (lc[ci] == '"' && respectDoubleQuotes && !inSingleQuotes)
                    {
                        inDoubleQuotes = !inDoubleQuotes;
                        word.Append(lc[ci]);
                    }
                    else if (lc[ci] == '\'' && respectSingleQuotes && !inDoubleQuotes)
                    {
                        inSingleQuotes = !inSingleQuotes;
                        word.Append(lc[ci]);
                    }
                    else if (!inDoubleQuotes && !inSingleQuotes && delimiters.Contains(lc[ci]))
                    {
                        // Delimiter runs are merged only after the first cell: with this option
                        // "a,,b" gives "a","b" rather than "a","","b", but ",a" still yields an
                        // empty first cell.
                        if (wordsFound != 0 && word.Length < 1 && consecutiveDelimitersAsOne)
                        {
                            continue;
                        }

                        if (stripQuotes)
                        {
                            result[li][wordsFound] = word.ToString().Trim(' ', '\t', '"', '\'');
                        }
                        else
                        {
                            result[li][wordsFound] = word.ToString().Trim();
                        }

                        word.Clear();
                        wordsFound++;

                        // Once maxCols cells are filled, the rest of the line is ignored.
                        if (wordsFound == maxCols)
                        {
                            break;
                        }
                    }
                    else
                    {
                        word.Append(lc[ci]);
                    }
                }

                // Text after the last delimiter becomes the final cell if there is room left; a
                // trailing delimiter, as in "a,", produces no extra cell here.
                if (word.Length > 0 && wordsFound < maxCols)
                {
                    if (stripQuotes)
                    {
                        result[li][wordsFound] = word.ToString().Trim(' ', '\t', '"', '\'');
                    }
                    else
                    {
                        result[li][wordsFound] = word.ToString().Trim();
                    }

                    wordsFound++;
                }

                // seemingly unnecessary but required based on the structure of this function: fill in blanks at the end of lines that run out
                for (int f = wordsFound; f < maxCols; f++)
                {
                    // Cells beyond the last one found are set to empty strings rather than left
                    // null.
                    result[li][f] = string.Empty;
                }
            }
        }

        public static List<int> IdentifyColumnStarts(List<string> lines, bool respectDoubleQuotes, bool respectSingleQuotes)
        {
            // first find the max length line
            int max = 0;
            // The widest line sets the length of the position map, and shorter lines only affect
            // the positions they reach.
            foreach (string line in lines)
            {
                if (line.Length > max)
                {
                    max = line.Length;
                }
            }

            // start by assuming everything is an empty space
            bool[] emptySpace = new bool[max];
            // A position stays empty only if no line has content there.
            for (int i = 0; i < max; i++)
            {
                emptySpace[i] = true;
            }

            // for each space found, keep it as an empty space as long as we do not find content
            foreach (string line in lines)
            {
                char[] lc = line.ToCharArray();
                bool inDQ = false;
                bool inSQ = false;
                for (int ci = 0; ci < line.Length; ci++)
                {
                    // if we are dealing with nested quotes of the same type, this will mess up.
                    if (respectDoubleQuotes && lc[ci] == '"' && !inSQ) { inDQ = !inDQ; }
                    // Quote state is toggled before the content test, so both the opening and
                    // closing quotes, and everything between them (spaces included), count as
                    // content.
                    if (respectSingleQuotes && lc[ci] == '\'' && !inDQ) { inSQ = !inSQ; }

                    // Positions that are already marked as content are never reset to empty.
                    if (emptySpace[ci])
                    {
                        // if character is not whitespace it is not an empty space
                        if (inDQ || inSQ || !char.IsWhiteSpace(lc[ci]))
                        {
                            emptySpace[ci] = false;
                        }
                    }
                }
            }

            // a column starts at 0 if the first character holds content,
            // and wherever content follows a group of empty space
            List<int> starts = new List<int>();
            // Content at position 0 starts the first column. Example: for "ab  cd" and "x   yz",
            // positions 2 and 3 are empty in both lines, so the starts are [0,4].
            if (max > 0 && !emptySpace[0])
            {
                starts.Add(0);
            }

            // Every change from empty space to content opens a new column at the content position,
            // and an all-whitespace input gives no starts.
            for (int i = 0; i < (max - 1); i++)
            {
                if (emptySpace[i] && !emptySpace[i + 1])
                {
                    starts.Add(i + 1);
                }
            }
            return starts;
        }
    }
}
